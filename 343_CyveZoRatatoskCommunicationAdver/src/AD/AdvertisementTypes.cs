using System;

namespace CyveZo.Ratatosk.Communication.Advertisement.AD
{
    /// <summary>
    /// The bits of the Flags data type of a BLE advertisement.
    /// </summary>
    [Flags]
    public enum AdvertisementTypes
    {
        Unknown = 0,
        LE_Limited_Discoverable_Mode = 0x01,
        LE_General_Discoverable_Mode = 0x02,
        BR_EDR_Not_Supported = 0x04,
        Si_m_SimLE_BR_EDR_Controller = 0x08,
        Si_m_SimLE_BR_EDR_Host = 0x10,
        NonConnectableIndication = 0x100
    }
}
