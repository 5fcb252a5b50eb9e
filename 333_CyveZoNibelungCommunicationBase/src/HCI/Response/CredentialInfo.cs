namespace CyveZo.Nibelung.Communication.Base.HCI.Response
{
    /// <summary>
    /// A security credential the dongle holds: its key version and index.
    /// </summary>
    public class CredentialInfo
    {
        public CredentialInfo(byte keyVersion, byte keyIndex, byte fittingType)
        {
            KeyVersion = keyVersion;
            KeyIndex = keyIndex;
            FittingType = fittingType;
        }

        public byte KeyVersion { get; }

        public byte KeyIndex { get; }

        public byte FittingType { get; }

        public override string ToString() => $"Key Version: {KeyVersion}, Key Index: {KeyIndex}, Fitting Type: {FittingType}";
    }
}
