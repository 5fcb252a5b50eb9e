using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyveZo.XPlatform.Ble.Contracts {
    /// <summary>
    /// A GATT descriptor under a characteristic.
    /// </summary>
    public interface IBleDescriptor {
        /// <summary>
        /// Unique identifier of the descriptor on the device
        /// </summary>
        Uuid Uuid { get; }
        /// <summary>
        /// The cached value from the last read or write.
        /// </summary>
        IReadOnlyCollection<byte> Value { get; }
        IBleCharacteristic Characteristic { get; }

        /// <summary>
        /// Read the value of the descriptor from the device
        /// </summary>
        /// <returns></returns>
        Task<byte[]> Read();

        /// <summary>
        /// Write new value of the descriptor to the device
        /// </summary>
        /// <param name="value">New value of the descriptor</param>
        /// <param name="writeWithoutResponse">Write without waiting for and protocol level response from the iDevice</param>
        /// <returns></returns>
        Task Write(byte[] value, bool writeWithoutResponse);
    }
}
