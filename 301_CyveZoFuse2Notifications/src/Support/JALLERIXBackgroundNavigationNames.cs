namespace CyveZo.Fuse2.Notifications.Support
{
	/// <summary>
	/// Navigation target names for the JALLERIXBackground module.
	/// </summary>
	public static class JALLERIXBackgroundNavigationNames
	{
		public const string FSWBACKGROUND = "JALLERIXBackground";
		public const string SOMETHING = "Something";
	}
}
