namespace Nibelung.CPD
{
    /// <summary>
    /// Pattern ID's of LED Feedback as implemented in the NoahLINK HAL (NoahLink_Device_NoahLink_HAL_specification_v9.docx)
    /// </summary>
    public enum LedPattern
    {
        /// <summary>
        /// Values run 0 to 18 in order, so inserting a member shifts every later value. None is 0
        /// and is therefore the default.
        /// </summary>
        None,
        PowerOff,
        NotLaunched,
        Launched,
        Connected,
        DataTransfer,
        LostConnection,
        FirmwareUpdate,
        TestRunning,
        NotConnected,
        // The colour patterns the fitting dongle's side lights show.
        AllOff,
        Green,
        YellowSolid,
        Blue,
        RgbPattern1,
        RgbPattern2,
        FastBlinkRgb,
        FastBlinkRed,
        FastBlinkGreen
    }
}
