/*
 * Tells a same-platform settings transfer apart from the two cross-platform directions.
 */
namespace CyveZo.Fuse2.FittingFrameWorkAPI
{
	internal enum TransferSettingsType
	{
		NotMixedPlatform,
		DookuToPalpatineType,
		PalpatineToDookuType
	}
}
