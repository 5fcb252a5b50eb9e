using CyveZo.Ratatosk;
using CyveZo.Ratatosk.NvramLayout;
using CyveZo.Ratatosk.Product;
using System;
using System.Linq;
using System.Collections.Generic;
using CyveZo.Ratatosk.Numeric;

namespace CyveZo.OperatingSystem.Dooku2.Controls
{
    /// <summary>
    /// PCB revision as recorded as manufacturing data in NvRam
    /// </summary>
    public class PcbRevision : BlackboardComponent
    {        
        /// <summary>
        /// Name of the layout node containing the revision
        /// </summary>
        private const string HardwareCalibrationDataName = "HardwareCalibrationData";

        /// <summary>
        /// Reads the PCB revision from the device NvRam
        /// </summary>
        /// <param name="channel">The interface channel</param>
        /// <returns>PCB revision</returns>
        public uint ReadPcbRevision(Channel channel)
        {
            // Reading goes through the storage layout and needs LoLA or granted DMA; any other
            // channel throws NotSupportedException.
            if (channel == null)
            {
                throw new ArgumentNullException("channel");
            }
            
            if (channel.CurrentProtocol == Protocols.Lola
                || channel.IsDirectMemoryAccessGranted)
            {
                // The first HardwareCalibrationDataItem with the matching display name is used;
                // duplicates beyond it are ignored.
                var hci = Blackboard.StorageLayout.LayoutItems.Values
                              .OfType<HardwareCalibrationDataItem>().FirstOrDefault(li => li.DisplayName == HardwareCalibrationDataName);
                if (hci == null)
                {
                    throw new BlackboardException("Could not find layoutitem HardwareCalibrationData");
                }

                hci.Read(channel);

                Dictionary<string, Int16> irt = new Dictionary<string, short>(hci.HardwareConfiguration);
                // Throws KeyNotFoundException when the configuration has no PCBRevision entry; a
                // negative short becomes a large uint, e.g. -1 gives 4294967295.
                return (uint)irt["PCBRevision"];
            }

            throw new NotSupportedException(
                "Unsupported protocol: " + channel.CurrentProtocol.ToString());
        }
    }
}
