/*
 * Groups a left and a right DeviceEntity as one IDeviceEntity, so a binaural selection travels as
 * a single value, with lookups between sides and entities.
 */
namespace DRANOZA.Web.Discovery.Models;

public class DeviceEntityPair : IDeviceEntity
{
    public DeviceEntityPair(DeviceEntity left, DeviceEntity right, bool isLinked = true) 
    {
        IsLinked = isLinked;
        Left = left;
        Right = right;
    } 
    
    public bool IsLinked { get; set; }  

    public DeviceEntity Left { get; }
    public DeviceEntity Right { get; }
    
    public CyveZo.XPlatform.Common.EarSide SideOf(DeviceEntity deviceEntity)
    {
        // Compares with Equals; an entity matching neither half yields EarSide.None instead of
        // throwing.
        if (deviceEntity.Equals(Left)) return CyveZo.XPlatform.Common.EarSide.Left;
        if (deviceEntity.Equals(Right)) return CyveZo.XPlatform.Common.EarSide.Right;
        return CyveZo.XPlatform.Common.EarSide.None;
    }

    public DeviceEntity DeviceEntityOf(CyveZo.XPlatform.Common.EarSide side) 
    {
        // Only Left and Right map to an entity; any other side throws InvalidOperationException.
        return side switch
        {
            CyveZo.XPlatform.Common.EarSide.Left => Left,
            CyveZo.XPlatform.Common.EarSide.Right => Right,
            _ => throw new InvalidOperationException($"{side} not allowed")
        };
    }
    
    public List<DeviceEntity> AsList() 
    {
        return new List<DeviceEntity> { Left, Right };
    }
    public void SetSelected(bool isSelected)
    {
        Left.SetSelected(isSelected);
        Right.SetSelected(isSelected);
    }

    /// <summary>
    /// Joins the two serial numbers with a hyphen: for example, A1 and B2 give "A1-B2".
    /// </summary>
    public string Id => Left.HearingDevice.SerialNumber + "-" + Right.HearingDevice.SerialNumber;
}
