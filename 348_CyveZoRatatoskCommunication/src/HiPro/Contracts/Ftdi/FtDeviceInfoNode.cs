using System;

namespace CyveZo.Ratatosk.Communication.HiPro.Contracts.Ftdi
{
    // Information on attached devices - used with FT_GetDeviceInfoList and FT_GetDeviceInfoDetail
    internal sealed class FtDeviceInfoNode
    {
        public uint Flags;                      	// Logical OR of FT_FLAGS
        public FtDevice Type;				        // Device type
        public uint Id;					            // Encoded with vendor ID and device ID
        public uint LocId;				            // Location ID
        /// <summary>
        /// Filled from a 16-byte buffer and cut at the first NUL, so the stored string carries no
        /// terminator.
        /// </summary>
        public string SerialNumber;		            // NULL terminated string
        public string Description;			        // NULL terminated string
        public IntPtr FtHandle;			            // Handle if allocated
    }
}
