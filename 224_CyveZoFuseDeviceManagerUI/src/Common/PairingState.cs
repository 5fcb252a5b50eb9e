namespace CyveZo.Fuse.DeviceManager.UI.Common
{
    /// <summary>
    /// Pairing progress of a wireless device; NotFound ends the search without a pairing.
    /// </summary>
    public enum PairingState
    {
        Unpaired,
        Pairing,
        Paired,
        NotFound
    }
}
