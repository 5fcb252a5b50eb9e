namespace CyveZo.Fuse.DeviceManager.UI.Common
{
    /// <summary>
    /// Options when no audiogram is available; Continue0dB proceeds with a 0 dB audiogram.
    /// </summary>
    public enum NoAudiogramStates
    {
        ExitAndEnter,
        MeasureInsitu,
        Continue0dB
    }
}
