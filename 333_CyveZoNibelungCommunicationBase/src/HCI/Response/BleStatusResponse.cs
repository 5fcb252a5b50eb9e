namespace CyveZo.Nibelung.Communication.Base.HCI.Response
{
    /// <summary>
    /// The outcome of a host operation made of several commands: success, or the status of the
    /// command that failed.
    /// </summary>
    public class BleStatusResponse
    {
        public BleStatusResponse()
        {
            Status = HciErrorCode.Success;
        }

        public BleStatusResponse(CommandResponseBase response)
        {
            Status = response?.Status ?? HciErrorCode.Success;
            Command = response?.Command;
        }

        public CommandOpcode Command { get; }

        public HciErrorCode Status { get; }

        public bool IsSuccess => Status == HciErrorCode.Success;

        public string StatusMessage => $"{Status} (0x{(byte)Status:X2})";

        public override string ToString() => $"BleStatusResponse: {StatusMessage}";
    }
}
