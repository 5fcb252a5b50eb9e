using System.ComponentModel.DataAnnotations;

namespace CyveZo.Fuse2.Accessories.Accessories.Support
{
    /// <summary>
    /// an enum used to describe the pairing state
    /// </summary>
    public enum PairingState
    {
        Unpaired,
        Pairing,
        Paired,
        /// <summary>
        /// The card starts as Unpaired; NotFound marks a search that found nothing.
        /// </summary>
        NotFound
    }
}
