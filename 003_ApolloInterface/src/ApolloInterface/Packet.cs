using System;

namespace ApolloInterface
{
  /// <summary>
  /// One USB message. Out: [command, data length, data...]. In: [command, status, data length, data...].
  /// </summary>
  public class Packet
  {
    public virtual byte[] payload { get; protected set; }

    /// <summary>
    /// The data bytes; null for a reply that was refused, is for another command or has an unexpected length.
    /// </summary>
    public byte[] data { get; protected set; }
  }

  public class OutPacket : Packet
  {
    public const int HeaderLength = 2;

    private readonly byte command;

    public OutPacket(byte command, int length)
    {
      this.command = command;
      data = new byte[length];
    }

    /// <summary>
    /// Built on read, so the data bytes set after creation are sent.
    /// </summary>
    public override byte[] payload
    {
      get
      {
        var bytes = new byte[HeaderLength + data.Length];
        bytes[0] = command;
        bytes[1] = (byte)data.Length;
        Buffer.BlockCopy(data, 0, bytes, HeaderLength, data.Length);
        return bytes;
      }
    }
  }

  public class InPacket : Packet
  {
    public const int HeaderLength = 3;

    public InPacket(byte[] received)
    {
      payload = received;

      if (received == null || received.Length < HeaderLength || received[1] != ApolloJalvivikInterface.UsbAck)
        return;

      int length = received[2];
      if (received.Length < HeaderLength + length)
        return;

      data = new byte[length];
      Buffer.BlockCopy(received, HeaderLength, data, 0, length);
    }

    internal static InPacket WithoutData(byte[] received)
    {
      return new InPacket(null) { payload = received };
    }

    public byte command
    {
      get { return payload[0]; }
    }
  }

  public abstract class OutPacketFactory
  {
    public abstract Packet Create(ApolloJalvivikInterface.Command command, int length = 0);
  }

  public abstract class InPacketFactory
  {
    /// <summary>
    /// Reply to the given command, with any data length.
    /// </summary>
    public abstract Packet Create(ApolloJalvivikInterface.Command command, byte[] received);

    /// <summary>
    /// Reply to the given command that must carry exactly length data bytes.
    /// </summary>
    public abstract Packet Create(ApolloJalvivikInterface.Command command, int length, byte[] received);
  }

  public class JalvivikOutPacketFactory : OutPacketFactory
  {
    public override Packet Create(ApolloJalvivikInterface.Command command, int length = 0)
    {
      return new OutPacket((byte)command, length);
    }
  }

  public class JalvivikInPacketFactory : InPacketFactory
  {
    public override Packet Create(ApolloJalvivikInterface.Command command, byte[] received)
    {
      return Create(command, -1, received);
    }

    public override Packet Create(ApolloJalvivikInterface.Command command, int length, byte[] received)
    {
      var packet = new InPacket(received);

      // The payload stays readable, but data is dropped when the reply does not match the request.
      if (packet.data != null && (packet.command != (byte)command || (length >= 0 && packet.data.Length != length)))
        return InPacket.WithoutData(received);

      return packet;
    }
  }
}
