using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.DomainServices
{
	/// <summary>
	/// One ear-to-ear feature's state as the master control shows it: whether both products
	/// offer it and whether it is on, with its texts.
	/// </summary>
	public class E2EFeatureStatus
	{
		public string FeatureID { get; set; }
		public ObjectName DisplayName { get; set; }
		public ObjectName Tooltip { get; set; }
		public ObjectName DisableWarningMsg { get; set; }
		public bool IsFeatureAvailable { get; set; }
		public bool IsFeatureEnabled { get; set; }
	}
}
