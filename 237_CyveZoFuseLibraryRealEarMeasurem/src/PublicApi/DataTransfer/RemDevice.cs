using System;

using CyveZo.Fuse.Common;
using CyveZo.Fuse.Common.Validation;

namespace CyveZo.Fuse.Library.RealEarMeasurement.PublicApi.DataTransfer
{
    /// <summary>
    /// Encapsulates information about a RealEar Measurement device
    /// </summary>
    public class RemDevice : ISelfValidating
    {
        /// <summary>
        /// A date indicating the earliest date a modulated speech noise capable measurement made in the
        /// format mm/dd/yyyy
        /// </summary>
        public static readonly DateTime ModulatedStartDate = new DateTime(1998, 11, 29);

        /// <summary>
        /// A string indicating the earliest version of a modulated speech noise capable measurement in
        /// the format x.xx
        /// </summary>
        public static readonly string ModulatedStartVersion = @"2.20";

        /// <summary>
        /// The user-assigned name of a REM device
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The version of the REM device's user interface
        /// </summary>
        public RemVersion MonitorVersion { get; set; }

        /// <summary>
        /// The version of the REM device's dsp instrument
        /// </summary>
        public RemVersion DspVersion { get; set; }

        /// <summary>
        /// The version of the REM device's embedded program
        /// </summary>
        public RemVersion ProgramVersion { get; set; }

        /// <summary>
        /// A semaphore representing the state of internal calibration
        /// </summary>
        public RemStatus Status { get; set; }

        /// <summary>
        /// The device’s RealEar Measurement system serial number
        /// </summary>
        public string SerialNumber { get; set; }

        /// <summary>
        /// Indicates the type of driver used to recognise the device
        /// </summary>
        public RemDriverType DriverType { get; set; }

        /// <summary>
        /// Ctor
        /// </summary>
        public RemDevice()
        {
            // A new device carries the version string as its serial number, so it passes the
            // non-empty serial check in IsValid.
            SerialNumber = ModulatedStartVersion;
            Name = string.Empty;
            // The default program version equals ModulatedStartVersion, so a new device reports
            // modulated speech noise support.
            ProgramVersion = new RemVersion( ModulatedStartVersion, new DateTime( 2001, 12, 15 ) );                                              
        }
        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="device">An instance of this class</param>
        public RemDevice(RemDevice device)
        {
            // A null source leaves every property at its default; the versions then hold null
            // strings.
            if (device != null)
            {
                Name = device.Name;
                MonitorVersion = device.MonitorVersion;
                DspVersion = device.DspVersion;
                ProgramVersion = device.ProgramVersion;
                Status = device.Status;
                SerialNumber = device.SerialNumber;
                DriverType = device.DriverType;
                IsNullObject = device.IsNullObject;
            }
        }

        /// <summary>
        /// Converts the object to its string representation
        /// </summary>
        /// <returns>A string representation of this object</returns>
        public override string ToString()
        {
            // Null-safe, so a device with a null name prints an empty string.
            return Name??string.Empty;
        }
        /// <summary>
        /// A method for determining whether this device supports speech bursting
        /// </summary>
        /// <returns>True if modulated noise is supported and false otherwise</returns>
        public bool SupportsModulatedSpeechNoise()
        {
            // This driver type is supported whatever the program version says.
            if (DriverType == RemDriverType.RemUsbDriver_v1_6_6)
                return true;

            // Beta version strings do not compare in order, so the release date is used for them.
            if (ProgramVersion.IsBeta())
            {
                // Strictly later than ModulatedStartDate; a release on that exact day does not
                // count.
                return ProgramVersion.ReleaseDate > ModulatedStartDate;
            }
            // Ordinal string comparison, which is only correct for same-width strings such as
            // "2.20" against "2.30".
            return ProgramVersion.ToString().CompareTo(ModulatedStartVersion) >= 0;
        }

        /// <summary>
        /// Whether the encapsulated data is valid
        /// </summary>
        /// <returns>True if the encapsulated data is valid</returns>
        private bool AreWeValid()
        {
            // Only the null-object flag and serial number are checked; names and versions are not.
            return !IsNullObject && !string.IsNullOrEmpty(SerialNumber);
        }

        /// <summary>
        /// Whether this instance contains valid data
        /// </summary>
        public bool IsValid
        {
            get { return AreWeValid(); }
        }

        /// <summary>
        /// Whether this instance is a Null-Object
        /// </summary>
        public bool IsNullObject { get; set; }
    }
}
