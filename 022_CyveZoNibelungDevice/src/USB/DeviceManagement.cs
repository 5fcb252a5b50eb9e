/*
 * Wraps the Windows SetupAPI to list the device interfaces of a class GUID and to restart a
 * device. FindDevicesFromGuidAsDevNodes is a lazy iterator. It opens a device information set,
 * walks the interfaces by index, and builds a DevNode for each one from the interface path,
 * registry properties and a status code, freeing native buffers as it goes. FindDevicesFromGuid
 * reduces those nodes to their paths. ResetDevice stands apart and works on an information set and
 * a device data pointer supplied by the caller.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using static CyveZo.Nibelung.Device.USB.NativeMethods;

namespace CyveZo.Nibelung.Device.USB
{
    [ExcludeFromCodeCoverage]
    public static class DeviceManagement
    {
        /// <summary>
        /// SetupDiGetClassDevs signals failure with INVALID_HANDLE_VALUE, which is -1, not zero.
        /// </summary>
        private static readonly IntPtr InvalidHandle = new IntPtr(-1);

        public static IEnumerable<string> FindDevicesFromGuid(Guid classGuid)
        {
            return FindDevicesFromGuidAsDevNodes(classGuid, false).Select(d => d.DevicePath);
        }

        /// <summary>
        /// Nothing runs until the result is enumerated. The native set is released only when
        /// enumeration finishes or the enumerator is disposed, so callers should either iterate
        /// fully or dispose the enumerator.
        /// </summary>
        public static IEnumerable<DevNode> FindDevicesFromGuidAsDevNodes(Guid classGuid, bool allDevices)
        {
            // DIGCF_DEVICEINTERFACE
            var flags = 0x10;
            if (!allDevices)
            {
                // DIGCF_PRESENT
                flags |= 0x02;
            }

            var bufferSize = 0;
            var detailDataBuffer = IntPtr.Zero;
            var deviceInfoSet = new IntPtr();
            var myDeviceInterfaceData = new SP_DEVICE_INTERFACE_DATA();
            try
            {
                deviceInfoSet = SetupDiGetClassDevs(ref classGuid, IntPtr.Zero, IntPtr.Zero, flags);

                if (deviceInfoSet == InvalidHandle)
                {
                    yield break;
                }

                // memberIndex advances only after the caller resumes past a yield. The loop ends
                // once SetupDiEnumDeviceInterfaces returns false, which covers both running out of
                // interfaces and errors.
                var memberIndex = 0;
                var lastDeviceSeen = false;
                while (!lastDeviceSeen)
                {
                    try
                    {
                        myDeviceInterfaceData.cbSize = Marshal.SizeOf(myDeviceInterfaceData);

                        if (!SetupDiEnumDeviceInterfaces(deviceInfoSet, IntPtr.Zero, ref classGuid, memberIndex,
                            ref myDeviceInterfaceData))
                        {
                            lastDeviceSeen = true;
                        }
                        else
                        {
                            var da = new SP_DEVINFO_DATA();
                            da.cbSize = Marshal.SizeOf(da);

                            // This first call passes no buffer and only learns the required detail
                            // size in bufferSize, so its failing return is ignored.
                            SetupDiGetDeviceInterfaceDetail(deviceInfoSet, ref myDeviceInterfaceData, IntPtr.Zero, 0,
                                ref bufferSize, ref da);

                            detailDataBuffer = Marshal.AllocHGlobal(bufferSize);

                            // The detail structure's cbSize must equal its native size for the
                            // process width, not the buffer length. That is 4 + 2 = 6 on 32-bit
                            // with two-byte characters, and 8 on 64-bit.
                            Marshal.WriteInt32(detailDataBuffer,
                                IntPtr.Size == 4 ? 4 + Marshal.SystemDefaultCharSize : 8);

                            SetupDiGetDeviceInterfaceDetail(deviceInfoSet, ref myDeviceInterfaceData, detailDataBuffer,
                                bufferSize, ref bufferSize, ref da);

                            // The path string follows the 4-byte cbSize field, so it starts at
                            // offset 4 into the buffer.
                            var pDevicePathName = Environment.Is64BitOperatingSystem
                                ? new IntPtr(detailDataBuffer.ToInt64() + 4)
                                : new IntPtr(detailDataBuffer.ToInt32() + 4);

                            var status = GetStatusCode(da);

                            var hardwareId = GetDeviceRegistryPropertyString(SPDRP.SPDRP_HARDWAREID,
                                deviceInfoSet, da);

                            var deviceDescription = GetDeviceRegistryPropertyString(SPDRP.SPDRP_DEVICEDESC,
                                deviceInfoSet, da);

                            var devNode = new DevNode(Marshal.PtrToStringAuto(pDevicePathName), hardwareId,
                                deviceDescription, (uint) status);

                            // When the caller asks for the next item, or disposes the enumerator,
                            // the inner finally frees this entry's detail buffer.
                            yield return devNode;
                            memberIndex++;
                        }
                    }
                    finally
                    {
                        if (detailDataBuffer != IntPtr.Zero)
                        {
                            Marshal.FreeHGlobal(detailDataBuffer);
                            detailDataBuffer = IntPtr.Zero;
                        }
                    }
                }
            }
            finally
            {
                // Runs on every exit from the iterator, including early disposal by the caller.
                if (deviceInfoSet != IntPtr.Zero)
                {
                    SetupDiDestroyDeviceInfoList(deviceInfoSet);
                }
            }
        }


        /// <summary>
        /// Asks the class installer to apply DIF_PROPERTYCHANGE with DICS_PROPCHANGE in the current
        /// hardware profile. It returns true only when both setting the parameters and calling the
        /// installer succeed, and the installer is called even if the first step failed.
        /// </summary>
        public static bool ResetDevice(IntPtr deviceInfoSet, IntPtr deviceInfoData)
        {
            var propChangeParams = new SP_PROPCHANGE_PARAMS
            {
                ClassInstallHeader =
                {
                    cbSize = Marshal.SizeOf(typeof(SP_CLASSINSTALL_HEADER)),
                    // DIF_PROPERTYCHANGE
                    InstallFunction = 18
                },
                // DICS_PROPCHANGE
                StateChange = 3,
                // DICS_FLAG_CONFIGSPECIFIC
                Scope = 2,
                HwProfile = 0
            };

            var piProppara = Marshal.AllocHGlobal(Marshal.SizeOf(propChangeParams));
            Marshal.StructureToPtr(propChangeParams, piProppara, true);

            // The caller's device data is copied into a newly allocated block, and that copy is
            // what both SetupAPI calls receive.
            var devInfoData = (SP_DEVINFO_DATA) Marshal.PtrToStructure(deviceInfoData, typeof(SP_DEVINFO_DATA));
            var piDevinfodata = Marshal.AllocHGlobal(Marshal.SizeOf(devInfoData));
            Marshal.StructureToPtr(devInfoData, piDevinfodata, false);

            var paramsSet = SetupDiSetClassInstallParams(
                deviceInfoSet,
                piDevinfodata,
                piProppara,
                Marshal.SizeOf(typeof(SP_PROPCHANGE_PARAMS))
            );

            // 18u is the same DIF_PROPERTYCHANGE code stored in the install header above.
            var installerCalled = SetupDiCallClassInstaller(
                18u,
                deviceInfoSet,
                piDevinfodata
            );

            Marshal.FreeHGlobal(piDevinfodata);
            Marshal.FreeHGlobal(piProppara);

            return paramsSet && installerCalled;
        }

        private static string GetDeviceRegistryPropertyString(SPDRP propertyId, IntPtr deviceInfoSet,
            SP_DEVINFO_DATA da)
        {
            // Reads at most 1024 bytes and returns the empty string if the call fails. The bytes
            // are decoded as UTF-16 and cut at the first NUL, so a multi-string property such as
            // the hardware ID list keeps only its first entry.
            var result = new byte[1024];
            var propertyValue = string.Empty;
            var isSuccess = SetupDiGetDeviceRegistryProperty(deviceInfoSet, ref da, propertyId, out _, result, 1024,
                out var requiredSize);
            if (isSuccess)
            {
                propertyValue = Encoding.Unicode.GetString(result, 0, (int) requiredSize).Split('\0')[0];
            }

            return propertyValue;
        }

        /// <summary>
        /// Returns whatever CM_Get_DevNode_Status returns, cast to CfgMgrStatusCode, and drops the
        /// values written back into suffix1 and suffix0.
        /// </summary>
        private static CfgMgrStatusCode GetStatusCode(SP_DEVINFO_DATA da)
        {
            var suffix0 = 0;
            var suffix1 = 0;
            return CM_Get_DevNode_Status(ref suffix1, ref suffix0, da.DevInst, 0);
        }
    }
}
