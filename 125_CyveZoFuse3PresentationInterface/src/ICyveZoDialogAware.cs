using System;
using System.Threading.Tasks;
using Prism.Services.Dialogs;
using CyveZo.Fuse3.Presentation.Interfaces.Events;

namespace CyveZo.Fuse3.Presentation.Interfaces;

/// <summary>
/// Provides framework elements for handling multiple typed dialog
/// </summary>
public interface ICyveZoDialogAware
{
    /// <summary>
    /// Both arguments default to null, so callers may close without a result or service;
    /// implementations must accept null for either and still raise RequestClose.
    /// </summary>
    Task RaiseRequestClose(IDialogResult dialogResult = null, object cyvezoDialogService = null);

    /// <summary>
    /// Raised to ask the host to close the dialog; handlers read the result from
    /// RequestCloseEventArgs.DialogResult, which may be null.
    /// </summary>
    event EventHandler<RequestCloseEventArgs> RequestClose;
    /// <summary>
    /// Title of dialog
    /// </summary>
    object Title { get; set; }

    /// <summary>
    /// Task context of dialog
    /// </summary>
    object DialogContext { get; }

    /// <summary>
    /// Runtime id of dialog
    /// </summary>
    string DialogId { get; }

    /// <summary>
    /// Dialog parameters
    /// </summary>
    IDialogParameters DialogParameters { get; }

    /// <summary>
    /// flag that indicates if should bluur background when dialog is shown
    /// </summary>
    bool IsBlurBackgroundVisible { get; set; }

    /// <summary>
    /// Event that is called when Dialog is shown
    /// </summary>
    /// <returns></returns>
    Task OnDialogShown();

    /// <summary>
    /// Event that is called when Dialog is attempted to close
    /// </summary>
    /// <returns></returns>
    Task<bool> CanCloseDialog();

    /// <summary>
    /// Event that is called when Dialog is closed
    /// </summary>
    /// <returns></returns>
    Task OnDialogClosed();

    /// <summary>
    /// Event that is called when the dialog is opened
    /// </summary>
    /// <param name="parameters"></param>
    /// <returns></returns>
    Task OnDialogOpened(IDialogParameters parameters);
}
