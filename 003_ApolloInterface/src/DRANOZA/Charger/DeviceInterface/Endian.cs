using System;
using System.Runtime.InteropServices;

namespace DRANOZA.Charger.DeviceInterface
{
  /// <summary>
  /// Converts values to and from the charger's little-endian byte order.
  /// </summary>
  public static class Endian
  {
    public static T FromLittle<T>(byte[] bytes) where T : unmanaged
    {
      var copy = new byte[Marshal.SizeOf<T>()];
      Buffer.BlockCopy(bytes, 0, copy, 0, copy.Length);
      if (!BitConverter.IsLittleEndian)
        Array.Reverse(copy);
      return MemoryMarshal.Read<T>(copy);
    }

    public static byte[] ToLittle<T>(T value) where T : unmanaged
    {
      var bytes = new byte[Marshal.SizeOf<T>()];
      MemoryMarshal.Write(bytes, in value);
      if (!BitConverter.IsLittleEndian)
        Array.Reverse(bytes);
      return bytes;
    }
  }
}
