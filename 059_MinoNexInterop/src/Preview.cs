namespace MinoNex.Interop
{
	public static partial class Msi
	{
		/// <summary>
		/// The user-interface preview of a database (<see cref="Database.EnablePreview"/>).
		/// </summary>
		public class Preview : MsiHandle
		{
			internal Preview(uint handle)
				: base(handle)
			{}
		}
	}
}
