namespace CyveZo.Ratatosk.Product.FittingSessionExceptions
{
    using System;

    /// <summary>
    /// Suggested action for the user.  
    /// </summary>
    /// <remarks>
    /// <para>
    /// These values are not to be taken as commands, they are merely suggestions.  It is up to the workflow to determine
    /// which action to take, and up to the user agent to prompt the user for an action, and show the prompt text to the user.
    /// </para>
    /// </remarks>
    [Serializable]
    public enum SuggestedAction
    {
        /// <summary>
        /// Ignore the error
        /// </summary>
        Ignore,

        /// <summary>
        /// Unknown action
        /// </summary>
        Unknown,

        /// <summary>
        /// Abort all
        /// </summary>
        Abort,

        /// <summary>
        /// Retry the last command
        /// </summary>
        Retry,

        /// <summary>
        /// Retry after stoping and detecting devices
        /// </summary>
        StopDetectAndRetry,

        /// <summary>
        /// The user needs to reconnect the device
        /// </summary>
        ReconnectDevice,

        /// <summary>
        /// The user needs to reboot the device
        /// </summary>
        RebootDevice,

        /// <summary>
        /// Adjust parameters for detection
        /// </summary>
        AdjustParameters,

        /// <summary>
        /// The user needs to click relevant button
        /// </summary>
        ClickButton,
        /// <summary>
        /// Cancel the current operation
        /// </summary>
        Cancel,
        /// <summary>
        /// Close the session
        /// </summary>
        Close,
        /// <summary>
        /// Leave the current workflow
        /// </summary>
        ExitWorkflow,
        /// <summary>
        /// Restart the operation
        /// </summary>
        Restart,
        /// <summary>
        /// Start the workflow over
        /// </summary>
        StartOver,
        /// <summary>
        /// Try another way to the same result
        /// </summary>
        TryAlternativeAction,
    }
}
