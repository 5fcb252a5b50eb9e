namespace CyveZo.Nibelung.L2CAP.Signalling.Handlers
{
    /// <summary>
    /// The signalling handler that answers a peer's connection parameter update requests.
    /// </summary>
    internal interface IConnectionParameterUpdateHandler : IL2CapSignallingHandler
    {
    }
}
