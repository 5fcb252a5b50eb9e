/*
 * Pairing operations an accessory can go through, including a cancelled pairing.
 */
using System.ComponentModel.DataAnnotations;

namespace CyveZo.Fuse2.Accessories.Accessories.Support
{
    public enum AccessoryPairingAction
    {
        Pairing,
        Unpairing,
        PairingCancelled
    }
}
