namespace CyveZo.Nibelung.Communication.Base.HCI.Response
{
    /// <summary>
    /// The outcome of a whole connect: the connection, or the status and the phase that failed.
    /// </summary>
    public class CreateConnectionResponse
    {
        private CreateConnectionResponse(HciErrorCode status, ConnectFailPhase failPhase, LeCreateConnectionResponse connectResponse, IConnection connection)
        {
            Status = status;
            FailPhase = failPhase;
            Response = connectResponse;
            Connection = connection;
        }

        public HciErrorCode Status { get; }

        public ConnectFailPhase FailPhase { get; }

        public LeCreateConnectionResponse Response { get; }

        public IConnection Connection { get; }

        public bool IsSuccess => Status == HciErrorCode.Success && Connection != null;

        public string StatusMessage => $"{Status} (0x{(byte)Status:X2}), {FailPhase}";

        public static CreateConnectionResponse CreateResultSuccess(LeCreateConnectionResponse connectResponse, IConnection connection)
        {
            return new CreateConnectionResponse(HciErrorCode.Success, ConnectFailPhase.NotFailed, connectResponse, connection);
        }

        public static CreateConnectionResponse CreateResultFailure(CommandResponseBase response)
        {
            return new CreateConnectionResponse(response.Status, ConnectFailPhase.ConnectPhase, response as LeCreateConnectionResponse, null);
        }

        public static CreateConnectionResponse CreateResultFailure(byte status, ConnectFailPhase failPhase)
        {
            return new CreateConnectionResponse((HciErrorCode)status, failPhase, null, null);
        }

        public override string ToString() => IsSuccess ? $"CreateConnectionResponse: Success ({Connection})" : $"CreateConnectionResponse: {StatusMessage}";
    }
}
