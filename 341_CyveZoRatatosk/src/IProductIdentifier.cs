using System;

namespace CyveZo.Ratatosk
{
    /// <summary>
    /// Identifies a product.
    /// </summary>
    public interface IProductIdentifier : IEquatable<IProductIdentifier>
    {
        /// <summary>
        /// Gets the network address of the product.
        /// </summary>
        NetworkAddress NetworkAddress { get; }

        /// <summary>
        /// Gets the network address of the other product of the pair.
        /// </summary>
        NetworkAddress OtherNetworkAddress { get; }

        /// <summary>
        /// Gets the serial number.
        /// </summary>
        string SerialNumber { get; }

        /// <summary>
        /// Gets the side.
        /// </summary>
        Side Side { get; }

        /// <summary>
        /// Gets the device name.
        /// </summary>
        string DeviceName { get; }

        /// <summary>
        /// Gets the private label.
        /// </summary>
        short PrivateLabel { get; }

        /// <summary>
        /// Gets the detected side, if any.
        /// </summary>
        Side? DetectedSide { get; }
    }
}
