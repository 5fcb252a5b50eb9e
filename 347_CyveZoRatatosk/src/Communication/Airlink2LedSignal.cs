namespace CyveZo.Ratatosk.Communication
{
    /// <summary>
    /// The signals the fitting dongle shows on its side lights. The fitting dongle's LED controller
    /// maps the colour and pattern signals to the dongle's colour patterns and the fitting states
    /// the callers signal to its state patterns (A_ to F_ it does not show).
    /// </summary>
    public enum Airlink2LedSignal : byte
    {
        Off,
        Green,
        Yellow,
        Blue,
        RgbPattern1,
        RgbPattern2,
        FastBlinkRgb,
        FastBlinkRed,
        FastBlinkGreen,
        Standby,
        DetectionStart,
        DataTransferStart,
        DataTransferEnd,
        DownloadToAidStart,
        TestModeStart,
        TestMode,
        TestModeSlowBlink,
        EarMarkOn,
        EarMarkSlowBlink,
        ChargeMarkOn,
        Jallerix2ActProgramOn,
        A_FadeToSolid,
        B_SolidWhileConnected,
        C_SlowFlashing,
        D_OffAndConnected,
        E_Solid,
        F_FastFlashing
    }
}
