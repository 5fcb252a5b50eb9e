
/*
 * Byte codes for vent and dome kinds, numbered without gaps from 0x00 (None) to 0x0C, with 0xFF
 * set apart as Unknown.
 */
namespace CyveZo.OperatingSystem.Dooku3.Controls {
    public enum CommonVentType : byte {
        None = 0x00,
        ComplyTip = 0x01,
        OpenDome = 0x02,
        TulipDome = 0x03,
        PowerDome = 0x04,
        StandardDome = 0x05,
        DoubleDome = 0x06,
        Pressure = 0x07,
        SmallVent = 0x08,
        MediumVent = 0x09,
        LargeVent = 0x0A,
        HollowShellMediumVent = 0x0B,
        HollowShellLargeVent = 0x0C,
        Unknown = 0xFF
    }
}
