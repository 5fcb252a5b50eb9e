/*
 * Exposes a device's advertising data as its decoded data types.
 */
using CyveZo.Nibelung.Communication.Base.HCI.Advertising;
using System;
using Nibelung.Domain;

namespace Nibelung.CPD.Device
{
    [CLSCompliant(false)]
    public interface IAdData
    {
        DecodedDataTypes DataTypes { get; }
    }
}
