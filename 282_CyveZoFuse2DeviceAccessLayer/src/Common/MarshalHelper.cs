using System.Runtime.InteropServices;

namespace CyveZo.Fuse2.DeviceAccessLayer.Common;

public static class MarshalHelper
{
	/// <summary>
	/// Cast a byte array to specific struct.
	/// </summary>
	/// <typeparam name="T">type of structure</typeparam>
	/// <param name="data">raw data array</param>
	public static T CastToStruct<T>( this byte[] data ) where T : struct
	{
		// The array is pinned so its address stays fixed while the struct is read. It must be at
		// least the marshalled size of T.
		var gcHandle = GCHandle.Alloc( data, GCHandleType.Pinned );
		var cSharpObject = (T)Marshal.PtrToStructure( gcHandle.AddrOfPinnedObject(), typeof(T) );

		gcHandle.Free();
		return cSharpObject;
	}

	/// <summary>
	/// Cast a struct to array that represent structure raw data
	/// </summary>
	/// <param name="data">struct need to be cast</param>
	public static byte[] CastToArray<T>( this T data ) where T : struct
	{
		var size = Marshal.SizeOf( typeof(T) );
		var byteArray = new byte[size];

		var gcHandle = GCHandle.Alloc( byteArray, GCHandleType.Pinned );
		// Passing true frees any previously marshalled content at the target before writing.
		Marshal.StructureToPtr( data, gcHandle.AddrOfPinnedObject(), true );
		gcHandle.Free();

		return byteArray;
	}
}
