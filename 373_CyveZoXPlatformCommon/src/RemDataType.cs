namespace CyveZo.XPlatform.Common
{
    /// <summary>
    /// Kind of real-ear measurement: real-ear to coupler or real-ear unaided gain.
    /// </summary>
    public enum RemDataType
    {
        Unknown,
        RECD,
        REUG,
        Measured,
        Calculate
    }
}
