/*
 * Event data that pairs a DialogType with a list of opened-dialog strings; both are fixed at
 * construction, and the list is kept as the reference passed in.
 */
using System;
using CyveZo.Fuse3.Dialogs.Interfaces;

namespace CyveZo.Fuse3.Dialogs
{
    public class DialogEventArgs
        : EventArgs, IDialogEventArgs
    {
        public DialogEventArgs(DialogType dialogType, System.Collections.Generic.IList<string> dialogsOpened)
        {
            DialogType = dialogType;
            DialogsOpened = dialogsOpened;
        }

        public DialogType DialogType { get; }
        public System.Collections.Generic.IList<string> DialogsOpened { get; }
    }
}
