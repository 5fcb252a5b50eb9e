namespace CyveZo.Fuse3.Pattern.Interfaces;

using CyveZo.Fuse3.Component.Interfaces;

/// <summary>
/// Header of an instrument: its title, full name, serial number, firmware version and headline
/// features.
/// </summary>
public interface IInstrumentHeaderViewModel
{
    ILayoutViewModel Title { get; }
    IFullNameViewModel FullName { get; }
    ISerialNumberViewModel SerialNumber { get; }
    IFirmwareVersionViewModel FirmwareVersion { get; }
    IHeadlineFeaturesViewModel HeadlineFeatures { get; }
    bool ShowInstrumentDetails { get; set; }
}
