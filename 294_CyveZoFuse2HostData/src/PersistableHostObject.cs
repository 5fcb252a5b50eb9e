namespace CyveZo.Fuse2.HostData
{
	using global::CyveZo.Fuse2.Hosts.Interfaces;
	using global::CyveZo.Fuse3.Shared.Common;

	/// <summary>
	/// Class implementation for IPersistableHostObject.
	/// </summary>
	public class PersistableHostObject : IPersistableHostObject
	{
		/// <summary>
		/// Gets or sets the data type.
		/// </summary>
		public HostObjectTypes DataType { get; set; }
		/// <summary>
		/// Gets or sets the version.
		/// </summary>
		public string Version { get; set; }
		/// <summary>
		/// Gets or sets the XMLData.
		/// </summary>
		public string XMLData { get; set; }
	}
}
