namespace CyveZo.Talrelio
{
	/// <summary>
	/// The launch argument's <c>Name=Value</c> tokens.
	/// </summary>
	public static class LaunchArgumentExtensions
	{
		/// <summary>
		/// The value of a <c>Name=Value</c> token; null for no token or one without a value.
		/// </summary>
		public static string GetValue(this string token)
		{
			int index = token == null ? -1 : token.IndexOf('=');
			return index < 0 ? null : token.Substring(index + 1);
		}
	}
}
