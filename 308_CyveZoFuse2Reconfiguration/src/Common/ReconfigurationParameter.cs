/*
 * Parameter key constants; nameof makes each value equal its own name, so ReconfigureSide is
 * "ReconfigureSide", matching the literal keys the states and view models use.
 */
namespace CyveZo.Fuse2.Reconfiguration.Common
{
	public class ReconfigurationParameter
	{
		public const string ReconfigureSide = nameof(ReconfigureSide);
		public const string CalibrateDFSSide = nameof(CalibrateDFSSide);
		public const string ReconfigureSelectionSide = nameof(ReconfigureSelectionSide);
		public const string PhysicalPropertiesChangedSide = nameof(PhysicalPropertiesChangedSide);
        public const string ReconfigurationFailed = nameof(ReconfigurationFailed);
	}
}
