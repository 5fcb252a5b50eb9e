/*
 * Tracks one BLE device seen in advertisements: its processing state, its latest advertisement
 * result with the flags derived from it, and a retry counter that drives cooldown.
 * SetAdvertisementResult refreshes the advertisement data. IncrementNoOfConnectionRetries and
 * ResetNoConnectionRetries move the node into and out of cooldown through the injected cooldown
 * service. IsInCoolDownMode compares CoolDownExpiration with the local clock on each read.
 */
using NLog;
using CyveZo.Ratatosk.Communication.Advertisement.BLE;
using CyveZo.Ratatosk.Communication.Advertisement.CooldownService;
using CyveZo.Ratatosk.Communication.Advertisement.Model;
using CyveZo.XPlatform.Ble.Contracts;
using System;

namespace CyveZo.Ratatosk.Communication.Advertisement
{
    internal class NodeInfo
    {
        private readonly ICooldownService _cooldownExpirationService;
        private readonly static Logger Logger = LogManager.GetLogger("CyveZo.Ratatosk.Communication.Advertisement");
        /// <summary>
        /// Count of failed processing attempts since the last reset; it is changed with Interlocked
        /// and passed to the cooldown service as a uint.
        /// </summary>
        private int _noOfFailedProcessingRetries;
        public NodeState State { get; set; }
        public IBleDevice BleDevice { get; set; }
        public AdvertisementNode AdvertisementNode { get; set; }
        public bool HaveDoneConnectAndRead { get; set; }
        public int ChangeBitSignal { get; private set; }
        /// <summary>
        /// Zero when no advertisement result has been stored yet.
        /// </summary>
        public int PushToDetectCounter => AdvertisementResult?.PushToDetectCounter ?? 0;
        public bool IsDiscoverable { get; private set; }
        public DateTime CoolDownExpiration { get; private set; }
        /// <summary>
        /// DateTime.MinValue, set by the constructor and by ResetNoConnectionRetries, keeps this
        /// false.
        /// </summary>
        public bool IsInCoolDownMode { get { return CoolDownExpiration > DateTime.Now; } }
        public BleAdvertisementResult AdvertisementResult { get; private set; }
        public BleDeviceIdentity DeviceIdentity { get; internal set; }

        public void SetAdvertisementResult(BleAdvertisementResult value)
        {
            AdvertisementResult = value;
            // Nullable fields overwrite only when present, so an advertisement that lacks them
            // keeps the previous values.
            if (value.ChangeBitSignal.HasValue)
            {
                ChangeBitSignal = value.ChangeBitSignal.Value;
            }
            if (value.IsNotBleDiscoverable.HasValue)
            {
                IsDiscoverable = !value.IsNotBleDiscoverable.Value;
            }
        }

        public NodeInfo(NodeState state, IBleDevice bleDevice, BleAdvertisementResult advertisementResult, ICooldownService cooldownExpirationServiceService)
        {
            State = state;
            BleDevice = bleDevice;
            // The constructor stores the result directly instead of calling
            // SetAdvertisementResult, so ChangeBitSignal and IsDiscoverable keep their defaults (0
            // and false) until SetAdvertisementResult runs.
            if (advertisementResult != null)
            {
                AdvertisementResult = advertisementResult;
            }
            _noOfFailedProcessingRetries = 0;
            _cooldownExpirationService = cooldownExpirationServiceService;
            CoolDownExpiration = DateTime.MinValue;
        }

        public void ResetNoConnectionRetries()
        {
            System.Threading.Interlocked.Exchange(ref _noOfFailedProcessingRetries, 0);
            CoolDownExpiration = DateTime.MinValue;
        }

        public void IncrementNoOfConnectionRetries(NodeState intermediateFailureState = NodeState.ConnectAndReadFailed, NodeState permanentFailureState = NodeState.CompleteConnectAndReadFailure)
        {
            System.Threading.Interlocked.Increment(ref _noOfFailedProcessingRetries);
            // The cooldown service decides from the new count whether the permanent or the
            // intermediate failure state applies.
            State = _cooldownExpirationService.HasCooldownExceededLimit((uint)_noOfFailedProcessingRetries)
                                ? permanentFailureState
                                : intermediateFailureState;
            var cooldownExpirationPeriod = _cooldownExpirationService.GetCooldownExpirationPeriod((uint)_noOfFailedProcessingRetries);
            if (Logger.IsInfoEnabled)
                Logger.Info($"Cooldown expiration period is {cooldownExpirationPeriod.TotalSeconds} seconds, no of retries {_noOfFailedProcessingRetries} state is {State}");
            // Example: a 30-second period returned at time T sets the expiration to T+30 s, and
            // IsInCoolDownMode stays true until then.
            CoolDownExpiration = DateTime.Now + cooldownExpirationPeriod;
        }
    }
}
