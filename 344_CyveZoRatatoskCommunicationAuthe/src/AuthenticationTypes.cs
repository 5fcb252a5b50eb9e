namespace CyveZo.Ratatosk.Communication.Authentication
{
    /// <summary>
    /// The credential side a capability or key is for, sent as a 16-bit value.
    /// </summary>
    public enum FittingType : ushort
    {
        Left = 1,
        Right = 2
    }

    /// <summary>
    /// The Message Integrity Check mode the instrument's fit-protocol configuration reports (its
    /// two low bits); an instrument without that configuration reports 0, no MIC.
    /// </summary>
    public enum MicModeType : byte
    {
        NoMic = 0,
        Optional = 1,
        Required = 2
    }

    /// <summary>
    /// The authentication protocol version the instrument reports (the two low bits of its
    /// capabilities), kept as its number.
    /// </summary>
    public enum ProtocolVersionType : byte
    {
    }

    /// <summary>
    /// The connection type sent with the certificate: with or without a token, with or without MIC.
    /// </summary>
    public enum ConnectionType : byte
    {
        NoTokenNoMic = 0,
        NoTokenWithMic = 1,
        WithTokenNoMic = 2,
        WithTokenWithMic = 3
    }
}
