namespace CyveZo.Ratatosk.FittingAuthentication
{
    /// <summary>
    /// The outcome of a fitting authentication; on success it carries the message transformer.
    /// </summary>
    public interface IGNAuthenticationResult
    {
        bool IsSuccess { get; }

        bool RetryGetNewToken { get; }

        IGNMessageTransformer MessageTransformer { get; }
    }
}
