// Stand-in for the Windows SetupAPI device-interface enumeration (setupapi.dll) that the Ratatosk
// programmer enumerators call through UnsafeNativeMethods. No Plug and Play manager is behind it:
// the present device interfaces are read from SETUPAPI_DEVICE_INTERFACES, entries
// "{class-guid}=device-path" separated by ';'.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace CyveZo.Ratatosk.Windows
{
    public static partial class UnsafeNativeMethods
    {
        public const int DIGCF_PRESENT = 0x02;
        public const int DIGCF_DEVICEINTERFACE = 0x10;
        public const int ERROR_INSUFFICIENT_BUFFER = 122;
        private const int ERROR_NO_MORE_ITEMS = 259;
        private const int ERROR_INVALID_HANDLE = 6;
        public static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);

        private static readonly Dictionary<IntPtr, string[]> DeviceInfoSets = new Dictionary<IntPtr, string[]>();
        private static int _nextDeviceInfoSet;

        [StructLayout(LayoutKind.Sequential)]
        public class SP_DEVINFO_DATA
        {
            public int cbSize;
            public Guid ClassGuid;
            public int DevInst;
            public IntPtr Reserved;
        }

        [StructLayout(LayoutKind.Sequential)]
        public class SP_DEVICE_INTERFACE_DATA
        {
            public int cbSize;
            public Guid InterfaceClassGuid;
            public int Flags;
            public IntPtr Reserved;
        }

        [StructLayout(LayoutKind.Sequential)]
        public class SP_DEVICE_INTERFACE_DETAIL_DATA
        {
            public uint cbSize;
        }

        /// <summary>
        /// A device information set of the interfaces of the class that SETUPAPI_DEVICE_INTERFACES
        /// names now.
        /// </summary>
        public static IntPtr SetupDiGetClassDevs(ref Guid classGuid, string enumerator, IntPtr hwndParent, int flags)
        {
            var wanted = classGuid;
            var paths = (Environment.GetEnvironmentVariable("SETUPAPI_DEVICE_INTERFACES") ?? string.Empty)
                .Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(entry => entry.Split(new[] { '=' }, 2))
                .Where(pair => pair.Length == 2 && Guid.TryParse(pair[0].Trim(), out var guid) && guid == wanted)
                .Select(pair => pair[1].Trim())
                .ToArray();

            lock (Sync)
            {
                var handle = new IntPtr(++_nextDeviceInfoSet);
                DeviceInfoSets[handle] = paths;
                return handle;
            }
        }

        public static bool SetupDiEnumDeviceInterfaces(IntPtr deviceInfoSet, SP_DEVINFO_DATA deviceInfoData, ref Guid interfaceClassGuid, uint memberIndex, SP_DEVICE_INTERFACE_DATA deviceInterfaceData)
        {
            var paths = GetDeviceInfoSet(deviceInfoSet);
            if (paths == null)
            {
                return false;
            }

            if (memberIndex >= paths.Length)
            {
                Marshal.SetLastPInvokeError(ERROR_NO_MORE_ITEMS);
                return false;
            }

            deviceInterfaceData.InterfaceClassGuid = interfaceClassGuid;
            deviceInterfaceData.Reserved = new IntPtr(memberIndex);
            return true;
        }

        /// <summary>
        /// Without a buffer it gives the size the detail needs (cbSize and the path with its
        /// terminator); with one it writes the path after cbSize.
        /// </summary>
        public static bool SetupDiGetDeviceInterfaceDetail(IntPtr deviceInfoSet, SP_DEVICE_INTERFACE_DATA deviceInterfaceData, IntPtr deviceInterfaceDetailData, uint deviceInterfaceDetailDataSize, out uint requiredSize, SP_DEVINFO_DATA deviceInfoData)
        {
            requiredSize = 0;
            var paths = GetDeviceInfoSet(deviceInfoSet);
            if (paths == null)
            {
                return false;
            }

            var index = deviceInterfaceData.Reserved.ToInt32();
            var encoding = RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? Encoding.Unicode : Encoding.UTF8;
            var path = encoding.GetBytes(paths[index] + "\0");
            requiredSize = (uint)(sizeof(uint) + path.Length);

            if (deviceInterfaceDetailData == IntPtr.Zero || deviceInterfaceDetailDataSize < requiredSize)
            {
                Marshal.SetLastPInvokeError(ERROR_INSUFFICIENT_BUFFER);
                return false;
            }

            Marshal.Copy(path, 0, deviceInterfaceDetailData + sizeof(uint), path.Length);
            return true;
        }

        public static bool SetupDiDestroyDeviceInfoList(IntPtr deviceInfoSet)
        {
            lock (Sync)
            {
                return DeviceInfoSets.Remove(deviceInfoSet);
            }
        }

        private static string[] GetDeviceInfoSet(IntPtr deviceInfoSet)
        {
            lock (Sync)
            {
                if (DeviceInfoSets.TryGetValue(deviceInfoSet, out var paths))
                {
                    return paths;
                }
            }

            Marshal.SetLastPInvokeError(ERROR_INVALID_HANDLE);
            return null;
        }
    }
}
