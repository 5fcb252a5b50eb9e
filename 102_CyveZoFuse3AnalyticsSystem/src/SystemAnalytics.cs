/*
 * Collects a snapshot of the machine into an AllSystemAnalytics object: management-class query
 * results from the shared searcher, Windows Forms screen data, the public IP, and a location
 * lookup for that IP. Each query method reads one class, skips null rows and copies selected
 * fields into a flat item, formatting sizes and speeds as text. GetAllSystemAnalytics awaits the
 * queries one after another and resolves location last, because the location step reads the
 * "Public IP" entry that the network adapter configuration query places at the front of its list.
 * The public IP comes from trying a fixed list of echo services in order until a reply passes
 * IsValidIp.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Security;
using System.Threading.Tasks;
using System.Windows.Forms;
using CyveZo.Fuse3.Analytics.System.Common;
using CyveZo.Fuse3.Analytics.System.Extensions;
using CyveZo.Fuse3.Analytics.System.Models;
using CyveZo.Fuse3.Management;
using CyveZo.Fuse3.Management.ManagementObjects;
using CyveZo.Fuse3.Native;
using CyveZo.Fuse3.Native.Common;

namespace CyveZo.Fuse3.Analytics.System
{
    public class SystemAnalytics
    {
        /// <summary>
        /// Both helpers are created once per SystemAnalytics instance and reused by every query
        /// method.
        /// </summary>
        private readonly CyveZoManagementObjectSearcher _CyveZoManagementObjectSearcher;
        private readonly LocationAnalytics _LocationAnalytics;
        public SystemAnalytics()
        {
            _CyveZoManagementObjectSearcher = new CyveZoManagementObjectSearcher();
            _LocationAnalytics = new LocationAnalytics();
        }

        #region User methods

        /// <summary>
        /// The queries run strictly in sequence, not in parallel. This method catches nothing, so
        /// an exception from any awaited query leaves it without a result.
        /// </summary>
        public async Task<AllSystemAnalytics> GetAllSystemAnalytics(SecureString accessKey)
        {
            AllSystemAnalytics analytics = new AllSystemAnalytics()
            {
                ComputerSystemAnalyticsItems = await this.GetComputerSystemValuesAsync(),
                OperatingSystemAnalyticsItems = await this.GetOperatingSystemValuesAsync(),
                DiskDriveAnalyticsItems = await this.GetDiskDriveValuesAsync(),
                NetworkAdapterConfigurationAnalyticsItems = await this.GetNetworkAdapterConfigurationValuesAsync(),
                PnpEntityAnalyticsItems = await this.GetPnpEntityValuesAsync(),
                ProcessorAnalyticsItems = await this.GetProcessorValuesAsync(),
                ProductAnalyticsItems = await this.GetProductValuesAsync(),
                SoundDeviceAnalyticsItems = await this.GetSoundDeviceValuesAsync(),
                TimeZoneAnalyticsItems = await this.GetTimeZoneValuesAsync(),
                VideoControllerAnalyticsItems = await this.GetVideoControllerValuesAsync(),
                ScreenAnalyticsItems = this.GetScreenValues(),
            };

            // This step depends on the configuration list assigned above, so it must stay after
            // the object initializer; the access key is only used here.
            analytics.LocationAnalyticsItem = await this.GetLocationConfigurationValuesAsync(analytics.NetworkAdapterConfigurationAnalyticsItems, accessKey);

            return analytics;
        }

        /// <summary>
        /// Every Get...ValuesAsync method follows this shape. It returns an empty list, never null,
        /// when the searcher result is null, and it skips null rows so the list holds only real
        /// entries.
        /// </summary>
        public async Task<IList<ComputerSystemAnalyticsItem>> GetComputerSystemValuesAsync()
        {
            IList<ComputerSystemAnalyticsItem> values = new List<ComputerSystemAnalyticsItem>();

            var results = await _CyveZoManagementObjectSearcher.GetWin32ComputerSystemAsync().ConfigureAwait(true);

            if (results != null)
            {
                foreach (Win32_ComputerSystem? item in results)
                {
                    if (item != null)
                    {
                        ComputerSystemAnalyticsItem value = new ComputerSystemAnalyticsItem()
                        {
                            DNSHostName = item.DNSHostName,
                            Manufacturer = item.Manufacturer,
                            Model = item.Model,
                            Name = item.Name,
                            SystemFamily = item.SystemFamily,
                            SystemSKUNumber = item.SystemSKUNumber,
                        };

                        values.Add(value);
                    }
                }
            }

            return values;
        }

        public async Task<IList<OperatingSystemAnalyticsItem>> GetOperatingSystemValuesAsync()
        {
            IList<OperatingSystemAnalyticsItem> values = new List<OperatingSystemAnalyticsItem>();

            var results = await _CyveZoManagementObjectSearcher.GetWin32OperatingSystemAsync().ConfigureAwait(true);

            if (results != null)
            {
                foreach (Win32_OperatingSystem? item in results)
                {
                    if (item != null)
                    {
                        // The architecture text is normalized: anything containing "64" becomes
                        // "64-bit", and anything containing "32" becomes "32-bit". The "64" check
                        // runs first and its output contains no "32", so it is never overwritten.
                        // Text containing neither is kept as is.
                        string? osArchitecture = item.OSArchitecture;
                        if (osArchitecture != null)
                        {
                            if (osArchitecture.Contains("64"))
                            {
                                osArchitecture = "64-bit";
                            }

                            if (osArchitecture.Contains("32"))
                            {
                                osArchitecture = "32-bit";
                            }
                        }

                        // Each memory field is cast to long before it is multiplied by 1024, so
                        // the product is computed in 64-bit arithmetic and the value is treated as
                        // kilobytes. For example, 8388608 becomes 8589934592 bytes before
                        // SizeUtility formats it.
                        OperatingSystemAnalyticsItem value = new OperatingSystemAnalyticsItem()
                        {
                            Caption = item.Caption,
                            CountryCode = item.CountryCode,
                            FreePhysicalMemory = SizeUtility.GetSizeWithSuffix((long)item.FreePhysicalMemory * 1024),
                            FreeSpaceInPagingFiles = SizeUtility.GetSizeWithSuffix((long)item.FreeSpaceInPagingFiles * 1024),
                            FreeVirtualMemory = SizeUtility.GetSizeWithSuffix((long)item.FreeVirtualMemory * 1024),
                            InstallDate = item.InstallDate,
                            LastBootUpTime = item.LastBootUpTime,
                            OSArchitecture = osArchitecture,
                            OSLanguage = item.OSLanguage,
                            TotalVirtualMemorySize = SizeUtility.GetSizeWithSuffix((long)item.TotalVirtualMemorySize * 1024),
                            TotalVisibleMemorySize = SizeUtility.GetSizeWithSuffix((long)item.TotalVisibleMemorySize * 1024),
                            Version = item.Version,
                        };

                        values.Add(value);
                    }
                }
            }

            return values;
        }

        public async Task<IList<DiskDriveAnalyticsItem>> GetDiskDriveValuesAsync()
        {
            IList<DiskDriveAnalyticsItem> values = new List<DiskDriveAnalyticsItem>();

            var results = await _CyveZoManagementObjectSearcher.GetWin32DiskDriveAsync().ConfigureAwait(true);

            if (results != null)
            {
                foreach (Win32_DiskDrive? item in results)
                {
                    if (item != null)
                    {
                        // Size is formatted without scaling, so it is passed on as a byte count.
                        DiskDriveAnalyticsItem value = new DiskDriveAnalyticsItem()
                        {
                            Caption = item.Caption,
                            DeviceID = item.DeviceID,
                            InterfaceType = item.InterfaceType,
                            Name = item.Name,
                            PNPDeviceID = item.PNPDeviceID,
                            Size = SizeUtility.GetSizeWithSuffix((long)item.Size),
                            Status = item.Status
                        };

                        values.Add(value);
                    }
                }
            }

            return values;
        }

        public async Task<IList<NetworkAdapterAnalyticsItem>> GetNetworkAdapterValuesAsync()
        {
            IList<NetworkAdapterAnalyticsItem> values = new List<NetworkAdapterAnalyticsItem>();

            var results = await _CyveZoManagementObjectSearcher.GetWin32NetworkAdapterAsync().ConfigureAwait(true);

            if (results != null)
            {
                foreach (Win32_NetworkAdapter? item in results)
                {
                    if (item != null)
                    {
                        // Speed is passed to SpeedUtility unscaled, unlike the processor clock
                        // below.
                        NetworkAdapterAnalyticsItem value = new NetworkAdapterAnalyticsItem()
                        {
                            AdapterType = item.AdapterType,
                            MACAddress = item.MACAddress,
                            Manufacturer = item.Manufacturer,
                            Name = item.Name,
                            PNPDeviceID = item.PNPDeviceID,
                            Speed = SpeedUtility.GetSpeedWithSuffix((long)item.Speed),
                        };

                        values.Add(value);
                    }
                }
            }

            return values;
        }
        /// <summary>
        /// A synthetic entry with Description "Public IP" is added before the real adapters, so it
        /// is always first when present. It is added only when the searcher returned a collection
        /// and the fetched IP is not blank. That description string is the marker
        /// GetLocationConfigurationValuesAsync matches on.
        /// </summary>
        public async Task<IList<NetworkAdapterConfigurationAnalyticsItem>> GetNetworkAdapterConfigurationValuesAsync()
        {
            IList<NetworkAdapterConfigurationAnalyticsItem> values = new List<NetworkAdapterConfigurationAnalyticsItem>();

            var win32Collection =
                await _CyveZoManagementObjectSearcher.GetWin32NetworkAdapterConfigurationAsync()
                    .ConfigureAwait(true);

            if (win32Collection != null)
            {
                // The public IP is fetched only when the adapter query succeeded; a null
                // collection therefore also means no "Public IP" entry.
                string? ip = await this.GetIPAddress();

                if (!string.IsNullOrWhiteSpace(ip))
                {
                    NetworkAdapterConfigurationAnalyticsItem value = new NetworkAdapterConfigurationAnalyticsItem()
                    {
                        Description = "Public IP",
                        IPAddress = new string[] { ip }
                    };

                    values.Add(value);
                }

                foreach (Win32_NetworkAdapterConfiguration? item in win32Collection)
                {
                    if (item != null)
                    {
                        NetworkAdapterConfigurationAnalyticsItem value = new NetworkAdapterConfigurationAnalyticsItem()
                        {
                            Description = item.Description,
                            IPAddress = item.IPAddress,
                            MACAddress = item.MACAddress,
                        };

                        values.Add(value);
                    }
                }
            }


            return values;
        }

        /// <summary>
        /// The result starts as an empty LocationAnalyticsItem rather than null. With a null list
        /// or no "Public IP" entry, the caller gets that empty item. Only the first matching entry
        /// is used, because the outer break leaves the foreach after its attempts.
        /// </summary>
        public async Task<LocationAnalyticsItem?> GetLocationConfigurationValuesAsync(IList<NetworkAdapterConfigurationAnalyticsItem>? networkAdapterConfigurationAnalyticsItems, SecureString accessKey)
        {
            LocationAnalyticsItem? value = new LocationAnalyticsItem();

            if (networkAdapterConfigurationAnalyticsItems != null)
            {
                foreach (NetworkAdapterConfigurationAnalyticsItem networkAdapterConfigurationAnalyticsItem in networkAdapterConfigurationAnalyticsItems)
                {
                    if (networkAdapterConfigurationAnalyticsItem?.Description == "Public IP")
                    {
                        // Only the first address of the entry is looked up; the synthetic entry
                        // holds exactly one.
                        string ip = networkAdapterConfigurationAnalyticsItem.IPAddress[0];

                        // This allows at most five lookups, each followed by a 5000 ms pause when
                        // it fails. Traced through, five failures mean five calls and five delays,
                        // about 25 seconds, because the delay also runs after the last attempt.
                        int attempts = 1;
                        while (attempts <= 5)
                        {
                            value = await this._LocationAnalytics.GetLocationAnalyticsItemByIpAsync(IpLookupType.IpApi, ip, accessKey);

                            // The loop stops at the first non-empty result, or at once when the
                            // text fails IsValidIp, since repeating a lookup for the same text
                            // cannot change its outcome. Each lookup overwrites value, so a null
                            // reply replaces the initial empty item, and the method can return
                            // null.
                            if (value?.IsEmpty() == false || !ip.IsValidIp()) break;

                            await Task.Delay(5000);

                            attempts++;
                        }

                        break;
                    }
                }
            }

            return value;
        }

        public async Task<IList<PnpEntityAnalyticsItem>> GetPnpEntityValuesAsync()
        {
            IList<PnpEntityAnalyticsItem> values = new List<PnpEntityAnalyticsItem>();

            var results = await _CyveZoManagementObjectSearcher.GetWin32PnPEntityAsync().ConfigureAwait(true);

            if (results != null)
            {
                foreach (Win32_PnPEntity? item in results)
                {
                    if (item != null)
                    {
                        PnpEntityAnalyticsItem value = new PnpEntityAnalyticsItem()
                        {
                            Manufacturer = item.Manufacturer,
                            Name = item.Name,
                            PNPClass = item.PNPClass,
                            PNPDeviceID = item.PNPDeviceID,
                            Status = item.Status,
                        };

                        values.Add(value);
                    }
                }
            }

            return values;
        }

        /// <summary>
        /// MaxClockSpeed is multiplied by 1000000 in long arithmetic, so it is treated as megahertz
        /// and formatted from hertz. For example, 3600 becomes 3600000000 before SpeedUtility
        /// formats it.
        /// </summary>
        public async Task<IList<ProcessorAnalyticsItem>> GetProcessorValuesAsync()
        {
            IList<ProcessorAnalyticsItem> values = new List<ProcessorAnalyticsItem>();

            var results = await _CyveZoManagementObjectSearcher.GetWin32ProcessorAsync().ConfigureAwait(true);

            if (results != null)
            {
                foreach (Win32_Processor? item in results)
                {
                    if (item != null)
                    {
                        ProcessorAnalyticsItem value = new ProcessorAnalyticsItem()
                        {
                            Name = item.Name,
                            NumberOfCores = item.NumberOfCores,
                            NumberOfEnabledCore = item.NumberOfEnabledCore,
                            NumberOfLogicalProcessors = item.NumberOfLogicalProcessors,
                            MaxClockSpeed = SpeedUtility.GetSpeedWithSuffix((long)item.MaxClockSpeed * 1000000)
                        };

                        values.Add(value);
                    }
                }
            }

            return values;
        }

        public async Task<IList<ProductAnalyticsItem>> GetProductValuesAsync()
        {
            IList<ProductAnalyticsItem> values = new List<ProductAnalyticsItem>();

            var results = await _CyveZoManagementObjectSearcher.GetWin32ProductAsync().ConfigureAwait(true);

            if (results != null)
            {
                foreach (Win32_Product? item in results)
                {
                    if (item != null)
                    {
                        ProductAnalyticsItem value = new ProductAnalyticsItem()
                        {
                            Name = item.Name,
                            Version = item.Version,
                        };

                        values.Add(value);
                    }
                }
            }

            return values;
        }

        public async Task<IList<SoundDeviceAnalyticsItem>> GetSoundDeviceValuesAsync()
        {
            IList<SoundDeviceAnalyticsItem> values = new List<SoundDeviceAnalyticsItem>();

            var results = await _CyveZoManagementObjectSearcher.GetWin32SoundDeviceAsync().ConfigureAwait(true);

            if (results != null)
            {
                foreach (Win32_SoundDevice? item in results)
                {
                    if (item != null)
                    {
                        SoundDeviceAnalyticsItem value = new SoundDeviceAnalyticsItem()
                        {
                            Name = item.Name,
                            PNPDeviceID = item.PNPDeviceID,
                            Status = item.Status,
                        };

                        values.Add(value);
                    }
                }
            }

            return values;
        }

        public async Task<IList<TimeZoneAnalyticsItem>> GetTimeZoneValuesAsync()
        {
            IList<TimeZoneAnalyticsItem> values = new List<TimeZoneAnalyticsItem>();

            var results = await _CyveZoManagementObjectSearcher.GetWin32TimeZoneAsync().ConfigureAwait(true);

            if (results != null)
            {
                foreach (Win32_TimeZone? item in results)
                {
                    if (item != null)
                    {
                        // Bias is turned into text with a unit suffix; for example, -300 becomes
                        // "-300 minutes".
                        TimeZoneAnalyticsItem value = new TimeZoneAnalyticsItem()
                        {
                            Bias = $"{item.Bias} minutes",
                            Caption = item.Caption,
                        };

                        values.Add(value);
                    }
                }
            }

            return values;
        }

        public async Task<IList<VideoControllerAnalyticsItem>> GetVideoControllerValuesAsync()
        {
            IList<VideoControllerAnalyticsItem> values = new List<VideoControllerAnalyticsItem>();

            var results = await _CyveZoManagementObjectSearcher.GetWin32VideoControllerAsync().ConfigureAwait(true);

            if (results != null)
            {
                foreach (Win32_VideoController? item in results)
                {
                    if (item != null)
                    {
                        // AdapterRAM is formatted as a byte count, without scaling.
                        VideoControllerAnalyticsItem value = new VideoControllerAnalyticsItem()
                        {
                            AdapterDACType = item.AdapterDACType,
                            AdapterRAM = SizeUtility.GetSizeWithSuffix((long)item.AdapterRAM),
                            DriverDate = item.DriverDate,
                            DriverVersion = item.DriverVersion,
                            Name = item.Name,
                            PNPDeviceID = item.PNPDeviceID,
                            VideoModeDescription = item.VideoModeDescription,
                            VideoProcessor = item.VideoProcessor,
                        };

                        values.Add(value);
                    }
                }
            }

            return values;
        }

        public IList<ScreenAnalyticsItem> GetScreenValues()
        {
            IList<ScreenAnalyticsItem> values = new List<ScreenAnalyticsItem>();

            for (int i = 0; i < Screen.AllScreens.Length; i++)
            {
                Screen screen = Screen.AllScreens[i];

                // The effective DPI is read through a native call at the screen's top-left bounds
                // point, so each screen reports its own scaling. Bounds and working area are
                // copied separately because the working area excludes space taken by docked bars.
                if (screen != null)
                {
                    // Get the DPI for the screen
                    NativeMethods.GetDpi(screen.Bounds.X, screen.Bounds.Y, DpiType.Effective, out uint dpiX, out uint dpiY);

                    ScreenAnalyticsItem value = new ScreenAnalyticsItem()
                    {
                        BitsPerPixel = screen.BitsPerPixel,
                        DeviceName = screen.DeviceName,
                        DpiX = dpiX,
                        DpiY = dpiY,
                        BoundsHeight = screen.Bounds.Height,
                        BoundsWidth = screen.Bounds.Width,
                        BoundsX = screen.Bounds.X,
                        BoundsY = screen.Bounds.Y,
                        IsPrimary = screen.Primary,
                        WorkingAreaHeight = screen.WorkingArea.Height,
                        WorkingAreaWidth = screen.WorkingArea.Width,
                        WorkingAreaX = screen.WorkingArea.X,
                        WorkingAreaY = screen.WorkingArea.Y,
                    };

                    values.Add(value);
                }
            }

            return values;
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// The services are tried in list order, and the loop stops at the first result that passes
        /// IsValidIp. A service that throws leaves result holding the previous service's text. If
        /// none succeeds, the method returns whatever text is left, which may be empty or not an
        /// IP, so callers must check it themselves.
        /// </summary>
        private async Task<string> GetIPAddress()
        {
            string result = string.Empty;

            List<string> urls = new List<string> { 
                "http://checkip.dyndns.org/",
                "http://checkip.amazonaws.com/",
                "https://ipinfo.io/ip",
                "https://api.ipify.org",
                "https://icanhazip.com",
                "https://wtfismyip.com/text" 
            };

            bool isFirst = true;

            foreach (string url in urls)
            {
                try
                {
                    using (HttpClient client = new HttpClient())
                    {
                        result = await client.GetStringAsync(new Uri(url));

                        if (isFirst)
                        {
                            int firstInd = result.IndexOf("Address: ") + 9;
                            int lastInd = result.LastIndexOf("</body>");
                            result = result.Substring(firstInd, lastInd - firstInd);
                        }
                        else
                        {
                            result = result?.Replace("\n", string.Empty) ?? string.Empty;
                        }
                    }
                }
                catch { }

                // The check sits after the catch, so a failed request simply moves on to the next
                // service.
                if (result.IsValidIp()) break;

                // Clearing the flag after the first pass means only the first service's reply is
                // parsed as an HTML page. Reordering the list would apply that parsing to the
                // wrong service.
                isFirst = false;
            }

            return result;
        }

        #endregion
    }
}
