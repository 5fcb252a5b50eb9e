/*
 * Names a fixed set of Win32 class names as string constants and maps most of them to the property
 * names gathered for each. Each key of the dictionary is one of these constants, so lookups by
 * constant and by the plain class name give the same entry.
 */
using System.Collections.Generic;

namespace CyveZo.Fuse3.Management.Common;

public static class CommonStrings
{
    /// <summary>
    /// nameof makes each value equal its own identifier, so Win32_Screen holds "Win32_Screen";
    /// renaming a constant also changes the string it holds.
    /// </summary>
    public const string Win32_Screen = nameof(Win32_Screen);
    public const string Win32_ComputerSystem = nameof(Win32_ComputerSystem);
    public const string Win32_Desktop = nameof(Win32_Desktop);
    public const string Win32_DesktopMonitor = nameof(Win32_DesktopMonitor);
    public const string Win32_DiskDrive = nameof(Win32_DiskDrive);
    public const string Win32_NetworkAdapter = nameof(Win32_NetworkAdapter);
    public const string Win32_NetworkAdapterConfiguration = nameof(Win32_NetworkAdapterConfiguration);
    public const string Win32_OperatingSystem = nameof(Win32_OperatingSystem);
    public const string Win32_PnPEntity = nameof(Win32_PnPEntity);
    public const string Win32_Processor = nameof(Win32_Processor);
    public const string Win32_Product = nameof(Win32_Product);
    public const string Win32_SoundDevice = nameof(Win32_SoundDevice);
    public const string Win32_TimeZone = nameof(Win32_TimeZone);
    public const string Win32_USBController = nameof(Win32_USBController);
    public const string Win32_VideoController = nameof(Win32_VideoController);
    public const string Win32_Location = nameof(Win32_Location);
    
    /// <summary>
    /// Twelve of the sixteen constants are keys here; Win32_Screen, Win32_Desktop,
    /// Win32_NetworkAdapter and Win32_Product are not, so the indexer throws KeyNotFoundException
    /// for them and TryGetValue returns false. The default comparer is case-sensitive, so
    /// "win32_processor" finds nothing. Readonly fixes only the reference: entries and lists can
    /// still be changed at run time. The initializer calls Add, so a repeated key throws while the
    /// type is initialised, and that failure surfaces as a TypeInitializationException on first use
    /// of the class.
    /// </summary>
    public static readonly IDictionary<string, IList<string>> Win32AnalyticsCollection = new Dictionary<string, IList<string>>
    {
        { Win32_ComputerSystem, new List<string> { "Manufacturer", "Model", "Domain", "Name", "PartOfDomain", "PowerState", "DomainRole", "NumberOfProcessors" } },
        { Win32_DesktopMonitor, new List<string> { "ScreenHeight", "ScreenWidth", "MonitorType", "Name", "PixelsPerXLogicalInch", "PixelsPerYLogicalInch" } },
        { Win32_DiskDrive, new List<string> { "Manufacturer", "Model", "SerialNumber", "Size", "DeviceID" } },
        { Win32_NetworkAdapterConfiguration, new List<string> { "DefaultIPGateway", "Description", "DHCPEnabled", "DHCPLeaseObtained", "DHCPServer", "DNSDomain", "DNSHostName", "IPAddress", "MacAddress" } },
        { Win32_OperatingSystem, new List<string> { "BootDevice", "BuildNumber", "Caption", "CodeSet", "CountryCode", "CurrentTimeZone", "FreePhysicalMemory", "InstallDate", "LastBootUpTime", "Locale", "LocalDateTime", "LocalDateTimeFromEpoch","MUILanguages", "Name", "NumberOfLanguages", "OSArchitecture", "PortableOperatingSystem", "SecondsSinceLastBoot", "TotalPhysicalMemory", "Version", "WindowsDirectory" } },
        { Win32_PnPEntity, new List<string> { "Service", "DeviceID", "ClassGuid", "Name" } },
        { Win32_Processor, new List<string> { "AddressWidth", "CurrentClockSpeed", "Manufacturer", "MaxClockSpeed", "Name", "NumberOfCores", "NumberOfLogicalProcessors" } },
        { Win32_SoundDevice, new List<string> { "ConfigManagerErrorCode", "ProductName", "DeviceID" } },
        { Win32_TimeZone, new List<string> { "Caption", "DaylightName", "Description", "StandardName" } },
        { Win32_USBController, new List<string> { "DeviceID", "Description", "Name" } },
        { Win32_VideoController, new List<string> { "AdapterRam", "AdapterDACType", "Description", "DriverVersion", "VideoMode", "VideoModeDescription", "VideoProcessor", "MaxMemorySupported", "DeviceID" } },
        { Win32_Location, new List<string> { "ISO_3166_2", "X", "Y", "Z" } },
    };

}
