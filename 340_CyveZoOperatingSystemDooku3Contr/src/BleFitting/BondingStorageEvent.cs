/*
 * Names four bonding storage actions as 16-bit codes from 0x01 to 0x04, with no value at zero.
 */
using CyveZo.Ratatosk.Core;
using System;

namespace CyveZo.OperatingSystem.Dooku3.Controls.BleFitting
{
    public enum BondingStorageEvent : short
    {
        DisableStorage = 0x01,
        EnableStorageAndNotify = 0x02,
        PersistStorage = 0x03,
        EnableStorage = 0x04
    }
}
