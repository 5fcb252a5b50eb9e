namespace CyveZo.Ratatosk.Fitting.FittingSessionExceptions
{
    using System;

    /// <summary>
    /// Error codes of booting a device
    /// </summary>
    [Serializable]
    public enum BootDeviceWorkFlowItemErrorCode
    {
        Unknown,

        BootDeviceException,

        CreateChannelException,
    }
}
