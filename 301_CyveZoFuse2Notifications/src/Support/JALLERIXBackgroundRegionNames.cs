namespace CyveZo.Fuse2.Notifications.Support
{
	/// <summary>
	/// Prism region names the JALLERIXBackground views register into.
	/// </summary>
	public static class JALLERIXBackgroundRegionNames
	{
		public const string FSWBACKGROUND_VIEW_REGION = "JALLERIXBackgroundViewRegion";

		public const string NAVIGATION_CONTENT_REGION = "JALLERIXBackgroundNavigationContentRegion";

		public const string EMPTY_NAVIGATION_CONTENT_REGION = "JALLERIXBackgroundEmptyNavigationContentRegion";
	}
}
