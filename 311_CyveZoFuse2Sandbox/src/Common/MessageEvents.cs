/*
 * Declares Prism pub-sub events that carry a DialogViewModel to subscribers that show it as a
 * dialog or a popup, plus enums for message box buttons, results and card modes.
 */
using Prism.Events;

using CyveZo.Fuse2.Sandbox.ViewModels.Dialogs;

using CyveZo.Fuse2.UICommon;

namespace CyveZo.Fuse2.Sandbox.Common
{
    public class ShowDialogViewEvent : PubSubEvent<DialogViewModel>
    {
        public ShowDialogViewEvent()
        {
        }
    }

    public class ShowPopupViewEvent : PubSubEvent<DialogViewModel>
    {
        public ShowPopupViewEvent()
        {
        }
    }

    public enum MessageBoxButtons
	{
		OK,
		OKCancel,
		/// <summary>
		/// OK is 0 and OKCancel 1; YesNoCancel is pinned to 3, so YesNo follows as 4.
		/// </summary>
		YesNoCancel = 3,
		YesNo
	}

	public enum MessageBoxResults
	{
		None,
		OK = 1,
		Cancel = 2,
		Yes = 6,
		No = 7
	}

    public enum MaterialCardModes
    {
	    Simple,
	    Advanced
    }
}
