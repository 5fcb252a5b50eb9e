namespace CyveZo.Ratatosk.Communication.WebLink
{
    using FittingAuthentication;
    using XPlatform.Ble.Contracts;

    /// <summary>
    /// Holds the message transformer of each side and passes characteristic data through it.
    /// </summary>
    public interface IGNMessageTransformerProvider
    {
        byte[] ProcessDataFromCharacteristic(Side side, string characteristicUuid, byte[] data);

        byte[] EncryptBleCharacteristicData(Side side, IBleCharacteristic bleCharacteristic, byte[] data);

        void Add(Side side, IGNMessageTransformer messageTransformer);

        IGNMessageTransformer Get(Side side);

        bool HasMessageTransformer(Side side);

        void Clear(Side side);
    }
}
