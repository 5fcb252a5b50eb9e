namespace CyveZo.Nibelung.NoahLink
{
    // These are found in 'AL1088 HCI Developers Guide.pdf' + 'AL1088 Host-firmware ICD v4.5.pdf'

    internal enum AirLinkOpcodes : byte
    {
        SoftReset = 0x70, // Almost like DirectReboot(), but doesn't shutdown PicSerial

        CommandConfigurationGetInfo = 0x90,
        CommandFlashRead = 0xA0,

        NrfGetVersion = 0xc3,
        /// <summary>
        /// AirLink 1 uses these two opcodes rather than NrfGetVersion.
        /// </summary>
        NrfGetVersionAirLink1Part1 = 0x12,
        NrfGetVersionAirLink1Part2 = 0x07,

        NrfReboot = 0xF5,
        CommandPicBootloader = 0xF2, // not officially documented!

        GetHardwareVersion = 0xfe,
        GetPicFirmwareVersion = 0xff
    }
}
