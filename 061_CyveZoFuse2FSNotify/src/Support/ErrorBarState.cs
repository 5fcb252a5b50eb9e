/*
 * States an error bar can be in: none, or update-errors consent.
 */
namespace CyveZo.Fuse2.FSNotify.Support;

public enum ErrorBarState
{
	None,
	UpdateErrorsConsent
}
