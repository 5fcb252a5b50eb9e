namespace CyveZo.Nibelung.Communication.Base.HCI.Response
{
    /// <summary>
    /// A command that ended without an answer from the controller (e.g. a timeout), with the reason.
    /// </summary>
    public class CommandErrorResponse : CommandResponseBase
    {
        public CommandErrorResponse(CommandOpcode command, string reason)
            : base(command, HciErrorCode.UnspecifiedError, null)
        {
            Reason = reason;
        }

        public string Reason { get; }

        public override string ToString() => $"CommandErrorResponse ({Command}): {Reason}";
    }
}
