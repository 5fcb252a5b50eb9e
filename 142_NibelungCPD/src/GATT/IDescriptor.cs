using System;
using System.Threading.Tasks;

namespace Nibelung.CPD.GATT
{
    /// <summary>
    /// A descriptor belonging to a characteristic, such as the CCCD.
    /// </summary>
    public interface IDescriptor : IGattEntityBase, IEquatable<IDescriptor>
    {
        /// <summary>
        /// The characteristic that holds this descriptor.
        /// </summary>
        ICharacteristic Characteristic { get; }

        #region Methods

        #region Read
        /// <summary>
        /// Reads the descriptor's value from the remote device.
        /// </summary>
        GattValue ReadValue();

        /// <summary>
        /// Async form of ReadValue.
        /// </summary>
        Task< GattValue > ReadValueAsync();
        #endregion

        #region Write

        /// <summary>
        /// Sends what is likely to be a new value for this descriptor to the remote device.</br>
        /// Awaits a response to confirm the operation was successful.
        /// </summary>
        /// <param name="value"></param>
        void WriteValue(byte[] value);

        /// <inheritdoc cref="WriteValue(byte[])" />
        void WriteValue(GattValue value);

        /// <inheritdoc cref="WriteValue(byte[])" />
        Task WriteValueAsync(byte[] value);

        /// <inheritdoc cref="WriteValue(byte[])" />
        Task WriteValueAsync(GattValue value);

        /// <summary>
        /// Sends what is likely to be a new value for this descriptor to the remote device.</br>
        /// Does not await a response. Using this for every write operation can lead to performance issues,
        /// depending on the remote gatt server on the remote device.
        /// </summary>
        /// <param name="value"></param>
        void WriteValueWithoutResponse(byte[] value);

        /// <inheritdoc cref="WriteValueWithoutResponse(byte[])" />
        void WriteValueWithoutResponse(GattValue value);

        /// <inheritdoc cref="WriteValueWithoutResponse(byte[])" />
        Task WriteValueWithoutResponseAsync(byte[] value);

        /// <inheritdoc cref="WriteValueWithoutResponse(byte[])" />
        Task WriteValueWithoutResponseAsync(GattValue value);

        #endregion

        #endregion
    }
}
