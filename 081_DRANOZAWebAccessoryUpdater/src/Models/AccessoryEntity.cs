/*
 * Wraps an accessory device for the update views with a selection flag and an icon path. The icon
 * path is chosen once, in the constructor, from the device's accessory type, and views read it
 * through Icon.
 */
using DRANOZA.Updates.FW.Services.Interfaces.AccessoryFWUpdater.Models;

namespace DRANOZA.Web.AccessoryUpdater.Models;

public class AccessoryEntity
{
    public AccessoryDevice AccessoryDevice { get; }
    public bool IsSelected { get; private set; } = false;

    private readonly string _Apollo_MultiMic_Image = "Apollo11_MultiMic.svg";
    private readonly string _Apollo_TVStreamer_Image = "Apollo9_TVStreamer.svg";
    public string Icon { get; } = string.Empty;


    public AccessoryEntity(AccessoryDevice accessoryDevice)
    {
        AccessoryDevice = accessoryDevice;

        switch (accessoryDevice.AccessoryType)
        {
            case CyveZo.XPlatform.Common.FuseAccessoryType.Apollo_MultiMic:
                Icon = "./_content/" + GetType().Assembly.GetName().Name + "/Images/" + _Apollo_MultiMic_Image;
                break;
            case CyveZo.XPlatform.Common.FuseAccessoryType.Apollo_TVStreamer:
                Icon = "./_content/" + GetType().Assembly.GetName().Name + "/Images/" + _Apollo_TVStreamer_Image;
                break;

        }
    }

    public void SetSelected(bool isSelected)
    {
        // Only stores the flag; no event is raised here.
        IsSelected = isSelected;
    }
}
