/*
 * Discovery progress values, with Failed as the unsuccessful end state.
 */
namespace CyveZo.Fuse2.AccessoryPairing.Models
{
    public enum DiscoveryState
    {
        Undiscovered,
        Discovering,
        Discovered,
        Failed
    }
}
