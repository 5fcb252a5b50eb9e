/*
 * Holds the node processing settings: detection device type, whether to negotiate MTU for
 * connect-and-read, the wait time per fitting data read in milliseconds, and the cooldown service
 * type. The constructors chain, so the parameterless one turns MTU negotiation on and selects
 * StaticSequence cooldown with a 300 ms wait.
 */
using CyveZo.Ratatosk.Communication.Advertisement.CooldownService;

namespace CyveZo.Ratatosk.Communication.Advertisement
{
    public class NodeProcessorConfiguration
    {
        /// <summary>
        /// Only the four-argument constructor changes this initializer value.
        /// </summary>
        public DetectionDeviceType DetectionDeviceType {get; set;} = DetectionDeviceType.HearingInstrument;

        public bool NegotiateMTUForConnectAndRead { get; set; }

        public ushort WaitTimeForEachFittingDataReadMs { get; set; }

        public CooldownServiceType CooldownServiceType { get; set; }

        public NodeProcessorConfiguration() : this(true)
        { }

        /// <summary>
        /// Fills in StaticSequence and 300 ms for the settings the caller does not give.
        /// </summary>
        public NodeProcessorConfiguration(bool negotiateMtuForConnectAndRead) : this(negotiateMtuForConnectAndRead, CooldownServiceType.StaticSequence, 300)
        { }

        /// <summary>
        /// Leaves DetectionDeviceType at HearingInstrument.
        /// </summary>
        public NodeProcessorConfiguration(bool negotiateMtuForConnectAndRead, CooldownServiceType cooldownServiceType, ushort waitTimeForEachFittingDataReadMs)
        {
            NegotiateMTUForConnectAndRead = negotiateMtuForConnectAndRead;
            WaitTimeForEachFittingDataReadMs = waitTimeForEachFittingDataReadMs;
            CooldownServiceType = cooldownServiceType;
        }

        public NodeProcessorConfiguration(DetectionDeviceType detectionDeviceType, bool negotiateMtuForConnectAndRead, CooldownServiceType cooldownServiceType, ushort waitTimeForEachFittingDataReadMs)
        {
            DetectionDeviceType = detectionDeviceType;
            NegotiateMTUForConnectAndRead = negotiateMtuForConnectAndRead;
            WaitTimeForEachFittingDataReadMs = waitTimeForEachFittingDataReadMs;
            CooldownServiceType = cooldownServiceType;
        }

        public override string ToString()
        {
            // Lists all four settings as name: value pairs.
            return $"DetectionDeviceType: {DetectionDeviceType}, NegotiateMTUForConnectAndRead: {NegotiateMTUForConnectAndRead}, " +
            $"CooldownServiceType: {CooldownServiceType}, WaitTimeForEachFittingDataReadMs: {WaitTimeForEachFittingDataReadMs}";
        }
    }
}
