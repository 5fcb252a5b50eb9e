/*
 * Command asking the peripheral to start a BLE scan. The constructor creates the nested Parms, so
 * callers fill Parameters in place rather than assigning one.
 */
using System;
using CyveZo.XPlatform.Ble.Contracts;
using CyveZo.XPlatform.RemoteCommunication.Domain.BaseClasses;
using CyveZo.XPlatform.RemoteCommunication.Domain.Names;

// ReSharper disable CheckNamespace

namespace CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleManager
{
    /// <summary>
    /// Definition of a command to start a scan for BLE devices.
    /// </summary>
    public class StartScanCommand : CommandBase
    {
        #region P R O P E R T I E S

        public Parms Parameters { get; set; }

        #endregion

        #region C O N S T R U C T O R S

        public StartScanCommand() : base(CommandName.StartScan)
        {
            Parameters = new Parms();
        }
        #endregion

        #region M E T H O D S

        public override string ToString()
        {
            string serviceIdsString;
            // Null and empty are treated alike, both meaning no service filter, and the default
            // from Parms prints as "<all>".
            if (Parameters.ServiceIds == null || Parameters.ServiceIds.Length == 0)
            {
                serviceIdsString = "<all>";
            }
            else
            {
                // Two ids A and B print as "A, B", each formatted through its own ToString.
                serviceIdsString = string.Join(", ", Parameters.ServiceIds);
            }
            // The class name is written literally, so a subclass would still print
            // "StartScanCommand".
            return $"StartScanCommand: ScanType: {Parameters.ScanType}, Timeout: {Parameters.Timeout}, " +
                   $"ServiceIds: {serviceIdsString}";
        }

        #endregion

        #region S U B - C L A S S E S

        public class Parms
        {
            #region P R O P E R T I E S

            public ScanType ScanType { get; set; }
            public TimeSpan Timeout { get; set; }
            public Uuid[] ServiceIds { get; set; }

            #endregion

            #region C O N S T R U C T O R S

            public Parms()
            {
                // Starts as an empty array rather than null, which matches the "<all>" case in
                // ToString.
                ServiceIds = Array.Empty<Uuid>();
            }

            #endregion

        }
        #endregion
    }
}
