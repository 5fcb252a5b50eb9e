using System;

namespace CyveZo.Ratatosk.Communication.Advertisement.Model
{
    /// <summary>
    /// The kinds of device an advertisement comes from; a detection may ask for several.
    /// </summary>
    [Flags]
    public enum DeviceType
    {
        None = 0,
        HearingInstrument = 1,
        Accessory = 2,
        Dongle = 4
    }

    /// <summary>
    /// Where the data of a node was read from.
    /// </summary>
    public enum NodeDataType
    {
        None,
        AdvertisementData,
        ConnectAndReadData
    }
}
