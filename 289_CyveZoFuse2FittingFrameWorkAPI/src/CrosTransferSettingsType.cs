/*
 * Lists the CROS settings-transfer cases, with Unknown as the default zero value.
 */
namespace CyveZo.Fuse2.FittingFrameWorkAPI
{
	internal enum CrosTransferSettingsType
	{
		Unknown,
		CrosToNonCros,
		NonCrosToCros,
		CrosToCrosWithTxSwap
	}
}
