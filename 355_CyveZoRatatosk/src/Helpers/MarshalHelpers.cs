/*
 * Copies raw bytes into a struct of type T by pinning the array and marshaling from its address;
 * data must hold at least Marshal.SizeOf of T bytes.
 */
using System.Runtime.InteropServices;

namespace CyveZo.Ratatosk.Helpers
{
    internal static class MarshalHelpers
    {
        public static T MapToStruct<T>(byte[] data) where T:struct
        {
            var handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                return (T)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(T));
            }
            finally
            {
                handle.Free();
            }
        }
    }
}
