/*
 * Lists the ways accessories can be handled: not set, transferred from a session, reset, or kept
 * as they are.
 */
namespace CyveZo.Fuse2.FittingFrameWorkAPI
{
	internal enum AccessoriesStatus
	{
		NotSet,
		TransferFromSession,
		ResetAccessories,
		KeepAccessoriesAsIs
	}
}
