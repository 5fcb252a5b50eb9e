/*
 * Byte codes for vent and dome types, with None at 0.
 */
namespace CyveZo.OperatingSystem.Dooku2.Controls
{
    public enum CommonVentType : byte
    {
        None = 0,
        ComplyTip = 1,
        OpenDome = 2,
        TulipDome = 3,       
        PowerDome = 4,
        StandardDome = 5,
        DoubleDome = 6,
        Pressure = 7,        
        SmallVent = 8,
        MediumVent = 9,        
        LargeVent = 10,
        HollowShellMediumVent = 11,
        HollowShellLargeVent = 12,
        /// <summary>
        /// Casting a byte from 13 to 254 gives an unnamed value, which Enum.IsDefined can detect.
        /// </summary>
        Unknown = 255
    }
}
