/*
 * Wraps a Prism dialog result so it can travel with the RequestClose event that dialog-aware view
 * models raise.
 */
using System;
using Prism.Services.Dialogs;

namespace CyveZo.Fuse3.Presentation.Interfaces.Events;

public class RequestCloseEventArgs : EventArgs
{
    public IDialogResult DialogResult { get; }
    public RequestCloseEventArgs(IDialogResult dialogResult)
    {
        // Stored as given with no null check, so handlers must expect a possibly null result.
        DialogResult = dialogResult;
    }
}
