namespace CyveZo.Ratatosk
{
    /// <summary>
    /// The memory space of an instrument that a read or write addresses; the value is the
    /// memory type byte of the LoLa memory info.
    /// </summary>
    public enum SpaceMarker : byte
    {
        Nvram = 0,
        AnalogChip = 1,
        Peripheral = 2,
        Q_Nor_Data_Space = 3,
        // The RAM spaces the BLE direct-access strategies read and write.
        Pram = 4,
        Xram = 5,
        Xram24 = 6,
        RadioRam8 = 7,
        RadioRam16 = 8,
        RadioRam32 = 9
    }
}
