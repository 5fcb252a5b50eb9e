/*
 * States a warning bar can show, from none through sign-in, connection, cloud and loading
 * conditions.
 */
namespace CyveZo.Fuse2.FSNotify.Support;

public enum WarningBarState
{
	None,
	NotSignedIn,
	NotConnected,
	CloudNotAvailable,
	LoadMoreActive,
	Loading
}
