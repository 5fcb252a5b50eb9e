/*
 * Holds the data-logging version number and the algorithm platform of a record.
 */
using System;
using CyveZo.XPlatform.BleIdentifier;

namespace CyveZo.XPlatform.ADL.Interface
{
    public interface IAdlPropertiesVersion
    {
        int Version { get; set; }
        AlgoPackage Platform { get; set; }
    }
}
