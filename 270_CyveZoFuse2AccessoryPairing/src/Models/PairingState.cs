/*
 * Pairing progress values, with NotFound kept apart from plain Unpaired.
 */
namespace CyveZo.Fuse2.AccessoryPairing.Models
{
    public enum PairingState
    {
        Unpaired,
        Pairing,
        Paired,
        NotFound
    }
}
