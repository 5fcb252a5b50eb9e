/*
 * Holds the bytes read from a characteristic, or an error code and message.
 */
namespace CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleCharacteristic
{
    using Domain.BaseClasses;
    using Domain.Names;
    using Newtonsoft.Json;

    /// <summary>
    /// Response sent after attempting to find read a Ble Characteristic.
    /// </summary>
    public class ReadCharacteristicResponse : ResponseBase
    {
        public ReadCharacteristicResponse()
            : base(ResponseName.ReadCharacteristic)
        {
        }

        public ReadCharacteristicResponse(ResponseErrors errorCode, string errorMessage)
            : base(ResponseName.ReadCharacteristic, errorCode, errorMessage)
        {
        }

        /// <summary>
        /// Has no initializer, so Value stays null until set, including on the error form.
        /// </summary>
        public byte[] Value { get; set; }
    }
}
