namespace CyveZo.Ratatosk.C7Strategies;

/// <summary>
/// The kind of a host I2C reply, its second byte.
/// </summary>
internal enum MessageType : byte
{
    /// <summary>
    /// The command was accepted; the platforms' acknowledge code.
    /// </summary>
    Ack = 0x02
}
