namespace CyveZo.Ratatosk.Communication.WirelessSession
{
    /// <summary>
    /// The step of a wireless connection that failed.
    /// </summary>
    public enum WirelessSessionConnectionFailureType
    {
        InternalError,
        Authentication,
        Bonding,
        LoLA
    }
}
