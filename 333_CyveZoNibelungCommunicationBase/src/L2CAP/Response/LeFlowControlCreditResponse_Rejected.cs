namespace CyveZo.Nibelung.Communication.Base.L2CAP.Response
{
    /// <summary>
    /// Response to a <see cref="ILeCommands.LeFlowControlCreditRequest"/>, that describes a failure.
    /// </summary>
    public class LeFlowControlCreditResponse_Rejected : L2CapSignallingResponseBase
    {
    }
}
