namespace CyveZo.Nibelung.Communication.Base.HCI.Response
{
    /// <summary>
    /// A security credential the dongle holds: its key version and index.
    /// </summary>
    public class CredentialInfo
    {
        public CredentialInfo(byte keyVersion, byte keyIndex)
        {
            KeyVersion = keyVersion;
            KeyIndex = keyIndex;
        }

        public byte KeyVersion { get; }

        public byte KeyIndex { get; }

        public override string ToString() => $"Key Version: {KeyVersion}, Key Index: {KeyIndex}";
    }
}
