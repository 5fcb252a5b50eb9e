using System;
using System.Collections.Generic;

namespace Nibelung.CPD
{
    /// <summary>
    /// The IDeviceInfo provided access to info about a device. 
    /// </summary>
    public interface IDeviceInfo : IDisposable
    {
        /// <summary>
        /// Collection of version info
        /// </summary>
        IFirmware Firmware { get; }
                
        /// <summary>
        /// The firmware version of the device.
        /// </summary>
        string FirmwareVersion { get; }

        /// <summary>
        /// The firmware version of the device.
        /// </summary>
        Version FirmwareVersionNumber { get; }

        /// <summary>
        /// The serial number of the device.
        /// This property is bases on the ECC electronic label and may be null.
        /// </summary>
        string SerialNumber { get; }

        /// <summary>
        /// The commercial name of the device.
        /// </summary>
        string DeviceTypeName { get; }

        /// <summary>
        /// Indicates whether the device is a BLE device.
        /// This property is bases on the ECC electronic label.
        /// </summary>
        bool IsBle { get; }

        /// <summary>
        /// Returns true is the device info is considered to be invalid.
        /// </summary>
        bool IsInvalid { get; }

        /// <summary>
        /// Indicates if the CPD was able to read the electronic data from the device.
        /// </summary>
        bool IsElectronicLabelAvailable { get; }

        /// <summary>
        /// Holds the values read from the electronic label. Check IsElectronicLabelAvailable before
        /// relying on them.
        /// </summary>
        IElectronicLabelCollection ElectronicLabel { get; }

        /// <summary>
        /// Returns a detailed version based on format 'FW.MAJ.MIN.BLD'
        /// </summary>
        string DetailedVersion { get; }
        
        /// <summary>
        /// Returns the Nordic nRF52 version. Null if protocol is below 2.4.
        /// </summary>
        Version NrfVersion { get; }
        
        /// <summary>
        /// Returns the PIC FW info as such
        /// </summary>
        IPicInfo PicInfo { get; }
        
        /// <summary>
        /// Marks the cached info as invalid; IsInvalid then reports true.
        /// </summary>
        void Invalidate();        
    }
    
    /// <summary>
    /// The label entries as strings, with named access to the common fields.
    /// </summary>
    public interface IElectronicLabelCollection : IReadOnlyCollection<string>
    {
        /// <summary>
        /// Model name taken from the label.
        /// </summary>
        string Model { get; }
        /// <summary>
        /// FCC identifier taken from the label.
        /// </summary>
        string Fcc { get; }
        /// <summary>
        /// IC identifier taken from the label.
        /// </summary>
        string Ic { get; }
        /// <summary>
        /// Format version of the ECC label layout.
        /// </summary>
        ushort EccFormatVersion { get; }
    }
}
