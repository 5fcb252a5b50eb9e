namespace CyveZo.Ratatosk.Communication.HiPro.Contracts.Ftdi
{
    /// <summary>
    /// Status codes the FTD2XX driver functions return, in the driver's order.
    /// </summary>
    internal enum FtdiStatus
    {
        FtOK,
        FtInvalidHandle,
        FtDeviceNotFound,
        FtDeviceNotOpened,
        FtIoError,
        FtInsufficientResources,
        FtInvalidParameter,
        FtInvalidBaudRate,
        FtDeviceNotOpenedForErase,
        FtDeviceNotOpenedForWrite,
        FtFailedToWriteDevice,
        FtEepromReadFailed,
        FtEepromWriteFailed,
        FtEepromEraseFailed,
        FtEepromNotPresent,
        FtEepromNotProgrammed,
        FtInvalidArgs,
        FtNotSupported,
        FtOtherError
    }

    /// <summary>
    /// Chip types the FTD2XX driver reports, in the driver's order.
    /// </summary>
    internal enum FtDevice
    {
        FtDevice232B,
        FtDevice8U232AM,
        FtDevice100AX,
        FtDeviceUnknown,
        FtDevice2232
    }

    /// <summary>
    /// Error conditions found beside an FtOK status.
    /// </summary>
    internal enum FtError
    {
        FtNoError,
        FtIncorrectDevice,
        FtInvalidBitmode,
        FtBufferSize
    }

    /// <summary>
    /// Line settings in the driver's codes.
    /// </summary>
    internal enum StopBits : byte
    {
        One = 0
    }

    internal enum Parity : byte
    {
        None = 0
    }

    internal enum FlowControl : ushort
    {
        None = 0
    }

    /// <summary>
    /// A failed FTD2XX driver call.
    /// </summary>
    internal sealed class FtdiException : System.Exception
    {
        public FtdiException(string message) : base(message)
        {
        }
    }
}
