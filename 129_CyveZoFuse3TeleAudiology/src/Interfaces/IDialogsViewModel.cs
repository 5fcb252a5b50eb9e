using System;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Analytics.Interfaces;

namespace CyveZo.Fuse3.TeleAudiology.Interfaces;

/// <summary>
/// Shows the module's dialogs; every action argument is optional and may be null.
/// </summary>
public interface IDialogsViewModel : IBaseViewModel
{
    /// <summary>
    /// Gets or sets the error action.
    /// </summary>
    /// <value>
    /// The error action.
    /// </value>
    Action? ErrorAction { get; set; }

    /// <summary>
    /// Initializes the wrapper.
    /// </summary>
    /// <param name="openTokJSWrapperViewModel">The open tok js wrapper view model.</param>
    void InitializeWrapper(IOpenTokJSWrapperViewModel openTokJSWrapperViewModel);

    /// <summary>
    /// Shows the retry dialog.
    /// </summary>
    /// <param name="message">The message.</param>
    /// <param name="title">The title.</param>
    /// <param name="positiveAction">The positive action.</param>
    /// <param name="neutralAction">The neutral action.</param>
    void ShowRetryDialog(ObjectName message,
        ObjectName? title = null,
        Action? positiveAction = null,
        Action? neutralAction = null);

    /// <summary>
    /// Shows the error dialog.
    /// </summary>
    /// <param name="message">The message.</param>
    /// <param name="title">The title.</param>
    /// <param name="positiveAction">The positive action.</param>
    void ShowErrorDialog(ObjectName message,
        ObjectName? title = null,
        Action? positiveAction = null);

    /// <summary>
    /// Shows the device selection dialog.
    /// </summary>
    /// <param name="viewModel">The view model.</param>
    /// <param name="positiveAction">The positive action.</param>
    /// <param name="negativeAction">The negative action.</param>
    void ShowDeviceSelectionDialog(IDevicesViewModel viewModel,
        Action? positiveAction = null,
        Action? negativeAction = null);

    /// <summary>
    /// Shows the connect or simulate dialog.
    /// </summary>
    /// <param name="connectAction">The connect action.</param>
    /// <param name="simulateAction">The simulate action.</param>
    void ShowConnectOrSimulateDialog(Action? connectAction = null,
        Action? simulateAction = null);

    /// <summary>
    /// Consent prompt; the positive and negative actions carry the patient's answer back to the
    /// caller.
    /// </summary>
    void ShowPatientConsent(Action? positiveAction = null,
        Action? negativeAction = null);
}
