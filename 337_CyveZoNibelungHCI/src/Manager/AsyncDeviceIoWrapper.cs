/*
 * Adapts a device's asynchronous read and write calls to a synchronous interface: Read blocks
 * until the device read completes, while Write returns as soon as the call has been made.
 */
using System.Runtime.CompilerServices;

namespace CyveZo.Nibelung.HCI.Manager
{
  using Core.Device;

  internal class AsyncDeviceIoWrapper : IDeviceIoWrapper
  {
    [MethodImpl( MethodImplOptions.AggressiveInlining )]
    public byte[] Read( IDevice device, int bytesToRead )
    {
      // Blocks the calling thread on Result; a null result stays null and a zero-length one
      // becomes a shared empty array.
      var result = device.ReadAsync( bytesToRead ).Result;

      if ( result == null ) {
        return null;
      }
      
      if ( result.Length == 0 ) {
        return System.Array.Empty< byte >();
      }
      
      return result.Buffer;
    }

    [MethodImpl( MethodImplOptions.AggressiveInlining )]
    public void Write( IDevice device, byte[] data )
    {
      device.WriteAsync( data );
    }
  }
}
