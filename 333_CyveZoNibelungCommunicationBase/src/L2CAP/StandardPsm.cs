/*
 * Fixed protocol/service multiplexer values as ushort, each odd in its low byte, with None as
 * zero; the signalling controller accepts these or a raw ushort.
 */
namespace CyveZo.Nibelung.Communication.Base.L2CAP {

    public enum StandardPsm : ushort
    {
        None       =   0x0000,
        SDP        =   0x0001,
        RFCOMM     =   0x0003,
        TCS_BIN    =   0x0005,
        TCS_BIN_CORDLESS = 0x0007,
        BNEP       =   0x000F,
        HID_Control= 0x0011,
        HID_Interrupt=   0x0013,
        UPnP        =   0x0015,
        AVCTP       =   0x0017,
        AVDTP       =   0x0019,
        AVCTP_Browsing =  0x001B,
        UDI_C_Plane=   0x001D,
        ATT         =   0x001F,
        DSP3D       =   0x0021,
        IPSP        =   0x0023,
        OTS         =   0x0025
    }
}
