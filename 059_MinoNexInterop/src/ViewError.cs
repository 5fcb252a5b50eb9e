using System;

namespace MinoNex.Interop
{
	public static partial class Msi
	{
		/// <summary>
		/// One error of a view's validation, as <see cref="MsiValidationException"/> carries them.
		/// </summary>
		[Serializable]
		public class ViewError
		{
		}
	}
}
