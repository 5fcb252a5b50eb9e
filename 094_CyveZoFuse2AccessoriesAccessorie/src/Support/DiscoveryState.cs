/*
 * Progress states of a search for an accessory, ending in found or failed.
 */
using System.ComponentModel.DataAnnotations;

namespace CyveZo.Fuse2.Accessories.Accessories.Support
{
    public enum DiscoveryState
    {
        Undiscovered,
        Discovering,
        Discovered,
        Failed
    }
}
