/*
 * Reads Windows Management Instrumentation (WMI) classes, and the registry's uninstall entries,
 * into lists of typed model objects. Each WMI method first checks for Windows. It then runs a
 * blocking ManagementObjectSearcher.Get on the thread pool, creates one model per returned
 * ManagementObject and fills it through InitializeWin32Object, which copies values onto same-named
 * public properties by reflection. Installed products are read from the Uninstall registry keys
 * instead, with TryGetValue reading single values. Off Windows every typed method returns an empty
 * list and the raw query method returns null.
 */
using System.Management;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using CyveZo.Fuse3.Management.Extensions;
using CyveZo.Fuse3.Management.ManagementObjects;

namespace CyveZo.Fuse3.Management
{
    /// <summary>
    /// Has no fields, so one instance can serve any number of calls; each call creates its own
    /// searcher or opens its own registry keys.
    /// </summary>
    public class CyveZoManagementObjectSearcher
    {
        public CyveZoManagementObjectSearcher()
        {
        }

        /// <summary>
        /// Puts "select * from " in front of the argument, so the argument must be a WQL class
        /// name, optionally followed by a WHERE clause; for example "Win32_Processor" becomes
        /// "select * from Win32_Processor". Returns the unmapped collection, or null off Windows,
        /// and leaves enumerating and disposing it to the caller.
        /// </summary>
        public async Task<ManagementObjectCollection?> GetManagementObjectCollectionAsync(string query)
        {
            ManagementObjectCollection? managementObjectCollection = null;

            // System.Management types throw PlatformNotSupportedException outside Windows, which
            // is why every call into them here is gated by this platform check. On other platforms
            // the searcher stays null, and the null-conditional call below leaves the result null.
            ManagementObjectSearcher? searcher = RuntimeInformation.IsOSPlatform(OSPlatform.Windows)
                ? new ManagementObjectSearcher($"select * from {query}")
                : null;

            // Get blocks while WMI runs the query, so it is moved onto a thread-pool thread.
            // ConfigureAwait(false) lets the rest of the method resume on any thread instead of
            // the caller's synchronization context.
            await Task.Run(() =>
            {
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    // The lambda writes a captured local that is read only after the awaited task
                    // has completed.
                    managementObjectCollection = searcher?.Get();
                }
            }).ConfigureAwait(false);

            return managementObjectCollection;
        }

        /// <summary>
        /// Returns one Win32_ComputerSystem per instance that WMI reports; the list is empty off
        /// Windows or when the query finds nothing. Every typed WMI method below repeats this
        /// sequence and differs only in the class name in the query and the model type created.
        /// </summary>
        public async Task<IList<Win32_ComputerSystem>> GetWin32ComputerSystemAsync()
        {
            IList<Win32_ComputerSystem> values = new List<Win32_ComputerSystem>();

            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                using ManagementObjectSearcher searcher = new ManagementObjectSearcher("select * from Win32_ComputerSystem");

                // Declared outside the lambda so that the result of Get can be carried out of the
                // background task.
                ManagementObjectCollection? managementObjectCollection = null;

                await Task.Run(() =>
                {
                    if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                    {
                        managementObjectCollection = searcher?.Get();
                    }
                }).ConfigureAwait(false);

                // Null only when Get was not run; an empty result enumerates zero times and leaves
                // the list empty.
                if (managementObjectCollection != null)
                {
                    // Each ManagementObject becomes a fresh model. A property that cannot be read
                    // or converted keeps its default instead of stopping the whole list.
                    foreach (ManagementObject managementObject in managementObjectCollection)
                    {
                        Win32_ComputerSystem win32ComputerSystem = new Win32_ComputerSystem();
                        InitializeWin32Object(managementObject, win32ComputerSystem);
                        values.Add(win32ComputerSystem);
                    }
                }
            }

            // The searcher from the using declaration is disposed when control leaves the if
            // block, which is after every object has been copied into a model.
            return values;
        }

        /// <summary>
        /// Same sequence as GetWin32ComputerSystemAsync, for the Win32_Desktop class.
        /// </summary>
        public async Task<IList<Win32_Desktop>> GetWin32DesktopAsync()
        {
            IList<Win32_Desktop> values = new List<Win32_Desktop>();

            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                using ManagementObjectSearcher searcher = new ManagementObjectSearcher("select * from Win32_Desktop");

                ManagementObjectCollection? managementObjectCollection = null;

                await Task.Run(() =>
                {
                    if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                    {
                        managementObjectCollection = searcher?.Get();
                    }
                }).ConfigureAwait(false);

                if (managementObjectCollection != null)
                {
                    foreach (ManagementObject managementObject in managementObjectCollection)
                    {
                        Win32_Desktop win32Desktop = new Win32_Desktop();
                        InitializeWin32Object(managementObject, win32Desktop);
                        values.Add(win32Desktop);
                    }
                }
            }

            return values;
        }

        /// <summary>
        /// Same sequence, for Win32_DesktopMonitor; the list gets one item per instance returned.
        /// </summary>
        public async Task<IList<Win32_DesktopMonitor>> GetWin32DesktopMonitorAsync()
        {
            IList<Win32_DesktopMonitor> values = new List<Win32_DesktopMonitor>();

            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                using ManagementObjectSearcher searcher = new ManagementObjectSearcher("select * from Win32_DesktopMonitor");

                ManagementObjectCollection? managementObjectCollection = null;

                await Task.Run(() =>
                {
                    if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                    {
                        managementObjectCollection = searcher?.Get();
                    }
                }).ConfigureAwait(false);

                if (managementObjectCollection != null)
                {
                    foreach (ManagementObject managementObject in managementObjectCollection)
                    {
                        Win32_DesktopMonitor win32DesktopMonitor = new Win32_DesktopMonitor();
                        InitializeWin32Object(managementObject, win32DesktopMonitor);
                        values.Add(win32DesktopMonitor);
                    }
                }
            }

            return values;
        }

        /// <summary>
        /// Same sequence, for Win32_DiskDrive.
        /// </summary>
        public async Task<IList<Win32_DiskDrive>> GetWin32DiskDriveAsync()
        {
            IList<Win32_DiskDrive> values = new List<Win32_DiskDrive>();

            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                using ManagementObjectSearcher searcher = new ManagementObjectSearcher("select * from Win32_DiskDrive");

                ManagementObjectCollection? managementObjectCollection = null;

                await Task.Run(() =>
                {
                    if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                    {
                        managementObjectCollection = searcher?.Get();
                    }
                }).ConfigureAwait(false);

                if (managementObjectCollection != null)
                {
                    foreach (ManagementObject managementObject in managementObjectCollection)
                    {
                        Win32_DiskDrive win32DiskDrive = new Win32_DiskDrive();
                        InitializeWin32Object(managementObject, win32DiskDrive);
                        values.Add(win32DiskDrive);
                    }
                }
            }

            return values;
        }

        /// <summary>
        /// Same sequence, for Win32_NetworkAdapter.
        /// </summary>
        public async Task<IList<Win32_NetworkAdapter>> GetWin32NetworkAdapterAsync()
        {
            IList<Win32_NetworkAdapter> values = new List<Win32_NetworkAdapter>();

            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                using ManagementObjectSearcher searcher = new ManagementObjectSearcher("select * from Win32_NetworkAdapter");

                ManagementObjectCollection? managementObjectCollection = null;

                await Task.Run(() =>
                {
                    if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                    {
                        managementObjectCollection = searcher?.Get();
                    }
                }).ConfigureAwait(false);

                if (managementObjectCollection != null)
                {
                    foreach (ManagementObject managementObject in managementObjectCollection)
                    {
                        Win32_NetworkAdapter win32NetworkAdapter = new Win32_NetworkAdapter();
                        InitializeWin32Object(managementObject, win32NetworkAdapter);
                        values.Add(win32NetworkAdapter);
                    }
                }
            }

            return values;
        }

        /// <summary>
        /// Same sequence, for Win32_NetworkAdapterConfiguration; models are created and filled
        /// exactly as in the other typed methods.
        /// </summary>
        public async Task<IList<Win32_NetworkAdapterConfiguration>> GetWin32NetworkAdapterConfigurationAsync()
        {
            IList<Win32_NetworkAdapterConfiguration> values = new List<Win32_NetworkAdapterConfiguration>();

            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                using ManagementObjectSearcher searcher = new ManagementObjectSearcher("select * from Win32_NetworkAdapterConfiguration");

                ManagementObjectCollection? managementObjectCollection = null;

                await Task.Run(() =>
                {
                    if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                    {
                        managementObjectCollection = searcher?.Get();
                    }
                }).ConfigureAwait(false);

                if (managementObjectCollection != null)
                {
                    foreach (ManagementObject managementObject in managementObjectCollection)
                    {
                        Win32_NetworkAdapterConfiguration win32NetworkAdapterConfiguration =
                            new Win32_NetworkAdapterConfiguration();

                        InitializeWin32Object(managementObject, win32NetworkAdapterConfiguration);
                        values.Add(win32NetworkAdapterConfiguration);
                    }
                }
            }

            return values;
        }

        /// <summary>
        /// Same sequence, for Win32_OperatingSystem.
        /// </summary>
        public async Task<IList<Win32_OperatingSystem>> GetWin32OperatingSystemAsync()
        {
            IList<Win32_OperatingSystem> values = new List<Win32_OperatingSystem>();

            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                using ManagementObjectSearcher searcher = new ManagementObjectSearcher("select * from Win32_OperatingSystem");

                ManagementObjectCollection? managementObjectCollection = null;

                await Task.Run(() =>
                {
                    if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                    {
                        managementObjectCollection = searcher?.Get();
                    }
                }).ConfigureAwait(false);

                if (managementObjectCollection != null)
                {
                    foreach (ManagementObject managementObject in managementObjectCollection)
                    {
                        Win32_OperatingSystem win32OperatingSystem = new Win32_OperatingSystem();
                        InitializeWin32Object(managementObject, win32OperatingSystem);
                        values.Add(win32OperatingSystem);
                    }
                }
            }

            return values;
        }

        /// <summary>
        /// Same sequence, for Win32_PnPEntity.
        /// </summary>
        public async Task<IList<Win32_PnPEntity>> GetWin32PnPEntityAsync()
        {
            IList<Win32_PnPEntity> values = new List<Win32_PnPEntity>();

            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                using ManagementObjectSearcher searcher = new ManagementObjectSearcher("select * from Win32_PnPEntity");

                ManagementObjectCollection? managementObjectCollection = null;

                await Task.Run(() =>
                {
                    if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                    {
                        managementObjectCollection = searcher?.Get();
                    }
                }).ConfigureAwait(false);

                if (managementObjectCollection != null)
                {
                    foreach (ManagementObject managementObject in managementObjectCollection)
                    {
                        Win32_PnPEntity win32PnPEntity = new Win32_PnPEntity();
                        InitializeWin32Object(managementObject, win32PnPEntity);
                        values.Add(win32PnPEntity);
                    }
                }
            }

            return values;
        }

        /// <summary>
        /// Same sequence, for Win32_Processor.
        /// </summary>
        public async Task<IList<Win32_Processor>> GetWin32ProcessorAsync()
        {
            IList<Win32_Processor> values = new List<Win32_Processor>();

            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                using ManagementObjectSearcher searcher = new ManagementObjectSearcher("select * from Win32_Processor");

                ManagementObjectCollection? managementObjectCollection = null;

                await Task.Run(() =>
                {
                    if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                    {
                        managementObjectCollection = searcher?.Get();
                    }
                }).ConfigureAwait(false);

                if (managementObjectCollection != null)
                {
                    foreach (ManagementObject managementObject in managementObjectCollection)
                    {
                        Win32_Processor win32Processor = new Win32_Processor();
                        InitializeWin32Object(managementObject, win32Processor);
                        values.Add(win32Processor);
                    }
                }
            }

            return values;
        }

        /// <summary>
        /// Builds products from the Uninstall registry keys instead of WMI. Every subkey under each
        /// Uninstall path becomes one Win32_Product, with Name, Version, InstallDate,
        /// InstallLocation and Vendor taken from the values DisplayName, DisplayVersion,
        /// InstallDate, InstallLocation and Publisher. Entries are neither filtered nor merged: a
        /// subkey without DisplayName still appears with a null Name, and a key name present under
        /// both paths yields two items.
        /// </summary>
        public async Task<IList<Win32_Product>> GetWin32ProductAsync()
        {
            IList<Win32_Product> values = new List<Win32_Product>();

            // The whole registry walk runs inside one background task. The list is filled only on
            // that thread and is returned only after the await has finished.
            await Task.Run(() =>
            {
                // Need to account for WOW6432Node (32-bit program on 64-bit OS)
                foreach (string wowSubkey in Environment.Is64BitOperatingSystem
                    ? new[] { string.Empty, @"WOW6432Node\" }
                    : new[] { string.Empty })
                {

                // Reset on each path, so a failed open on the second path cannot reuse the key
                // from the first.
                RegistryKey? subRegistry = null;

                try
                {
                    if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                    {
                        // On a 64-bit OS the loop opens
                        // "SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall" and then
                        // "SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall".
                        // OpenSubKey returns null for a missing path, and the empty catch absorbs
                        // any exception, so either case just skips that path.
                        subRegistry = Registry.LocalMachine.OpenSubKey(
                            $@"SOFTWARE\{wowSubkey}Microsoft\Windows\CurrentVersion\Uninstall");
                    }
                }
                catch
                {
                }

                if (subRegistry != null)
                {
                    // This call is not inside a try block, unlike the opens, so an exception here
                    // faults the task and surfaces from the await.
                    string[]? productKeys = RuntimeInformation.IsOSPlatform(OSPlatform.Windows)
                        ? subRegistry.GetSubKeyNames()
                        : null;

                    if (productKeys != null)
                    {
                        for (int i = 0; i < productKeys.Length; i++)
                        {
                            string productKey = productKeys[i];

                            RegistryKey? productSubregistry = null;

                            try
                            {
                                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                                {
                                    // A product subkey that cannot be opened stays null and is
                                    // skipped; the loop goes on with the next name.
                                    productSubregistry = subRegistry.OpenSubKey(productKey);
                                }
                            }
                            catch
                            {
                            }

                            if (productSubregistry != null)
                            {
                                // TryGetValue already returns a string or null, and ToObjectString
                                // returns a string unchanged. InstallDate is kept as the raw
                                // registry text, not parsed into a date.
                                Win32_Product win32Product = new Win32_Product
                                {
                                    Name = TryGetValue(productSubregistry, "DisplayName")?.ToObjectString(),
                                    Version = TryGetValue(productSubregistry, "DisplayVersion")?.ToObjectString(),
                                    InstallDate = TryGetValue(productSubregistry, "InstallDate")?.ToObjectString(),
                                    InstallLocation = TryGetValue(productSubregistry, "InstallLocation")?.ToObjectString(),
                                    Vendor = TryGetValue(productSubregistry, "Publisher")?.ToObjectString()
                                };

                                values.Add(win32Product);

                                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                                {
                                    // Each product key is closed as soon as its values are read,
                                    // before the next one is opened.
                                    productSubregistry.Close();
                                    productSubregistry.Dispose();
                                }
                            }
                        }
                    }

                    if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                    {
                        // The Uninstall key is closed only after all its subkeys have been
                        // processed, because each of them was opened through it.
                        subRegistry.Close();
                        subRegistry.Dispose();
                    }
                }
                }
            }).ConfigureAwait(false);

            return values;
        }

        /// <summary>
        /// The Obsolete attribute has its error flag set, so any call to this method fails to
        /// compile. Its body queries the WMI Win32_Product class with the same sequence as the
        /// other typed methods.
        /// </summary>
        [Obsolete("Please use GetWin32ProductAsync() instead. This is for reference.", true)]
        public async Task<IList<Win32_Product>> GetWin32ProductSlowlyAsync()
        {
            IList<Win32_Product> values = new List<Win32_Product>();

            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                using ManagementObjectSearcher searcher = new ManagementObjectSearcher("select * from Win32_Product");

                ManagementObjectCollection? managementObjectCollection = null;

                await Task.Run(() =>
                {
                    if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                    {
                        managementObjectCollection = searcher?.Get();
                    }
                }).ConfigureAwait(false);

                if (managementObjectCollection != null)
                {
                    foreach (ManagementObject managementObject in managementObjectCollection)
                    {
                        Win32_Product win32Product = new Win32_Product();
                        InitializeWin32Object(managementObject, win32Product);
                        values.Add(win32Product);
                    }
                }
            }

            return values;
        }

        /// <summary>
        /// Same sequence, for Win32_SoundDevice.
        /// </summary>
        public async Task<IList<Win32_SoundDevice>> GetWin32SoundDeviceAsync()
        {
            IList<Win32_SoundDevice> values = new List<Win32_SoundDevice>();

            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                using ManagementObjectSearcher searcher = new ManagementObjectSearcher("select * from Win32_SoundDevice");

                ManagementObjectCollection? managementObjectCollection = null;

                await Task.Run(() =>
                {
                    if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                    {
                        managementObjectCollection = searcher?.Get();
                    }
                }).ConfigureAwait(false);

                if (managementObjectCollection != null)
                {
                    foreach (ManagementObject managementObject in managementObjectCollection)
                    {
                        Win32_SoundDevice win32SoundDevice = new Win32_SoundDevice();
                        InitializeWin32Object(managementObject, win32SoundDevice);
                        values.Add(win32SoundDevice);
                    }
                }
            }

            return values;
        }

        /// <summary>
        /// Same sequence, for Win32_TimeZone.
        /// </summary>
        public async Task<IList<Win32_TimeZone>> GetWin32TimeZoneAsync()
        {
            IList<Win32_TimeZone> values = new List<Win32_TimeZone>();

            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                using ManagementObjectSearcher searcher = new ManagementObjectSearcher("select * from Win32_TimeZone");

                ManagementObjectCollection? managementObjectCollection = null;

                await Task.Run(() =>
                {
                    if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                    {
                        managementObjectCollection = searcher?.Get();
                    }
                }).ConfigureAwait(false);

                if (managementObjectCollection != null)
                {
                    foreach (ManagementObject managementObject in managementObjectCollection)
                    {
                        Win32_TimeZone win32TimeZone = new Win32_TimeZone();
                        InitializeWin32Object(managementObject, win32TimeZone);
                        values.Add(win32TimeZone);
                    }
                }
            }

            return values;
        }

        /// <summary>
        /// Same sequence, for Win32_USBController.
        /// </summary>
        public async Task<IList<Win32_USBController>> GetWin32USBControllerAsync()
        {
            IList<Win32_USBController> values = new List<Win32_USBController>();

            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                using ManagementObjectSearcher searcher = new ManagementObjectSearcher("select * from Win32_USBController");

                ManagementObjectCollection? managementObjectCollection = null;

                await Task.Run(() =>
                {
                    if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                    {
                        managementObjectCollection = searcher?.Get();
                    }
                }).ConfigureAwait(false);

                if (managementObjectCollection != null)
                {
                    foreach (ManagementObject managementObject in managementObjectCollection)
                    {
                        Win32_USBController win32UsbController = new Win32_USBController();
                        InitializeWin32Object(managementObject, win32UsbController);
                        values.Add(win32UsbController);
                    }
                }
            }

            return values;
        }

        /// <summary>
        /// Same sequence, for Win32_VideoController.
        /// </summary>
        public async Task<IList<Win32_VideoController>> GetWin32VideoControllerAsync()
        {
            IList<Win32_VideoController> values = new List<Win32_VideoController>();

            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                using ManagementObjectSearcher searcher = new ManagementObjectSearcher("select * from Win32_VideoController");

                ManagementObjectCollection? managementObjectCollection = null;

                await Task.Run(() =>
                {
                    if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                    {
                        managementObjectCollection = searcher?.Get();
                    }
                }).ConfigureAwait(false);

                if (managementObjectCollection != null)
                {
                    foreach (ManagementObject managementObject in managementObjectCollection)
                    {
                        Win32_VideoController win32VideoController = new Win32_VideoController();
                        InitializeWin32Object(managementObject, win32VideoController);
                        values.Add(win32VideoController);
                    }
                }
            }

            return values;
        }

        /// <summary>
        /// Fills toObject by matching each public property of its runtime type to the WMI property
        /// with the same name. The target property's type picks the conversion: string goes through
        /// ToObjectString with the invariant culture, DateTime is parsed from WMI's DMTF datetime
        /// text, other value types go through Convert.ChangeType, and anything else is assigned as
        /// it is.
        /// </summary>
        private void InitializeWin32Object(ManagementObject managementObject, object toObject)
        {
            PropertyInfo[] fromPropertyInfos = toObject.GetType().GetProperties();

            for (int i = 0; i < fromPropertyInfos.Length; i++)
            {
                // The try sits inside the loop. A failure on one property, whether it is missing
                // from the WMI class, read-only in the model or not convertible, is absorbed, and
                // only that property keeps its default.
                try
                {
                    PropertyInfo fromPropertyInfo = fromPropertyInfos[i];

                    PropertyData? fromPropertyData = RuntimeInformation.IsOSPlatform(OSPlatform.Windows)
                        ? managementObject?.Properties[fromPropertyInfo.Name]
                        : null;

                    // Null WMI values are skipped, so the model keeps its default for that
                    // property.
                    if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows) && fromPropertyData?.Value != null)
                    {
                        if (fromPropertyInfo.PropertyType == typeof(string))
                        {
                            fromPropertyInfo.SetValue(toObject, fromPropertyData.Value.ToObjectString(), null);
                        }
                        else if (fromPropertyInfo.PropertyType == typeof(DateTime))
                        {
                            // Only a property typed exactly DateTime takes this branch; DateTime?
                            // is also a value type, so it falls to the next branch.
                            fromPropertyInfo.SetValue(toObject,
                                ManagementDateTimeConverter.ToDateTime(fromPropertyData.Value.ToString()), null);
                        }
                        else if (fromPropertyInfo.PropertyType.IsValueType)
                        {
                            // The invariant culture keeps conversions independent of the machine
                            // locale. A WMI uint64 value 17179869184 becomes a long 17179869184,
                            // while a value too large for the target type throws
                            // OverflowException, which the catch absorbs.
                            fromPropertyInfo.SetValue(toObject,
                                Convert.ChangeType(fromPropertyData.Value, fromPropertyInfo.PropertyType,
                                    System.Globalization.CultureInfo.InvariantCulture), null);
                        }
                        else
                        {
                            // Arrays and other reference types are assigned directly; SetValue
                            // throws when the value's type does not fit the property, and the
                            // catch skips that property.
                            fromPropertyInfo.SetValue(toObject, fromPropertyData.Value, null);
                        }
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Reads one registry value as invariant text. Returns null when the key is null, the value
        /// is absent, the platform is not Windows or the read throws. A REG_DWORD value of 42 comes
        /// back as "42".
        /// </summary>
        private object? TryGetValue(RegistryKey? registryKey, string name)
        {
            object? objectValue = null;

            try
            {
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    objectValue = registryKey?.GetValue(name)?.ToObjectString();
                }
            }
            catch
            {
            }

            return objectValue;
        }
    }
}
