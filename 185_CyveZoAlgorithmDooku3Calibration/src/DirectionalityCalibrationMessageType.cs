namespace CyveZo.Algorithm.Dooku3.Calibration
{
    /// <summary>
    /// Tells the receiver how to present Message. Only Message is for logging alone; all other
    /// values are shown to the user, and WaitingUserNext and WaitingUserText expect a reply before
    /// the process continues.
    /// </summary>
    public enum DirectionalityCalibrationMessageType
    {
        /// <value>
        /// To be recorded in a log, not presented to the user.
        /// </value>
        Message,
        /// <value>
        /// To be presented to the user, not including any request for next/ok.
        /// </value>
        UserInformation,
        /// <value>
        /// To be presented to the user, containing a request for next/ok.
        /// </value>
        WaitingUserNext,
        /// <value>
        /// To be presented to the user, containing a request for text input.
        /// </value>
        WaitingUserText,
        /// <value>
        /// To be presented to the user, containing a request for talking to be putinto the mic.
        /// </value>
        ReadFromDevice,
    };
}
