/*
 * Cable kinds carry explicit values 0 to 7, so reordering the members leaves each number
 * unchanged.
 */
namespace CyveZo.Fuse3.Shared.Common
{
    public enum CableType
    {
        CS44_ProgAdapter = 0,
        CS44_ProgAdapterII = 1,
        CS44_ProgBatteryDoor = 2,
        CS44_ProgPill = 3,
        CS63_FlexStrip = 4,
        IIC_ProgramPill = 5,
        CS44_CS63_FlexStrip = 6,
        //set to wireless for wireless fittings. 
        Wireless = 7,
    }
}
