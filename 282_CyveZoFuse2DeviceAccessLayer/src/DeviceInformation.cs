/*
 * Wraps one FittingNetworkNode and exposes it through IDeviceInformation. Some properties read the
 * node live on every access. Others (name, modification date, side, addresses, paired state) are
 * snapshots taken by SetValuesFromFittingNetworkNode, which runs in the constructor, from
 * UpdateValuesFromFittingNode and on most mode changes. The constructor also builds the detectable
 * receiver data. For wirelessly detected, non-Adp nodes it subscribes to node events, which the
 * handlers re-raise as parameterless Action events, sometimes after refreshing state first.
 * Dispose detaches those handlers, so it should be called before the wrapper is dropped while the
 * node lives on.
 */
using System;
using System.Text;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Communication;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.HardwareExtensions;
using CyveZo.XPlatform.Logging.Interfaces;

namespace CyveZo.Fuse2.DeviceAccessLayer
{
    internal class DeviceInformation : IDeviceInformation
    {
        /// <summary>
        /// Fixed at construction; gates the wireless-only flags, SignalStrength and the event
        /// subscriptions.
        /// </summary>
        private bool _IsDetectedWirelessly;
        /// <summary>
        /// True when the constructor was given a side other than EarSide.None; read only by
        /// IsTimedOutNotConnectible.
        /// </summary>
        private bool _KnownDevice;

        public FittingNetworkNode FittingNetworkNode { get; private set; }

        public string Address => FittingNetworkNode.Address.ToString();

        /// <summary>
        /// Read live from the node on every access; 0 when there is no node.
        /// </summary>
        public int BatteryLevel => FittingNetworkNode?.BatteryLevel ?? 0;

        public string SerialNumber => FittingNetworkNode?.SerialNumber;

        /// <summary>
        /// Snapshot, replaced by SetValuesFromFittingNetworkNode and ChangeFlexDeviceName rather
        /// than read live.
        /// </summary>
        public StringVersion DeviceName { get; private set; }

        public int OptionsForDevice => FittingNetworkNode?.OptionsForDevice ?? 0;

        public int PrivateLabel => FittingNetworkNode?.PrivateLabel ?? 0;

        public string NetworkAddress { get; private set; }

        public string OtherNetworkAddress { get; private set; }

        public PairedState NetworkPairedState { get; private set; }

        public EarSide ConnectedSide { get; private set; }

        public DateTimeOffset DateModified { get; internal set; }

        public bool IsBleDevice => FittingNetworkNode?.Protocol == Protocols.Ble;

        /// <summary>
        /// Needs both wireless detection and the node being in PhonePairedProtected mode; a null
        /// node yields false.
        /// </summary>
        public bool IsPhonePairedNotConnectible =>
            _IsDetectedWirelessly && FittingNetworkNode?.Mode == FittingNetworkNodeMode.PhonePairedProtected;

        /// <summary>
        /// All four conditions must hold. With a null node, the Protocol test passes (null differs
        /// from Adp), but CanAuthenticate defaults to true and is negated, so the result is false.
        /// </summary>
        public bool IsTimedOutNotConnectible =>
            _IsDetectedWirelessly
            && !_KnownDevice
            && FittingNetworkNode?.Protocol != Protocols.Adp
            && !(FittingNetworkNode?.CanAuthenticate ?? true);

        /// <summary>
        /// Uses -1 as a sentinel when the device was not found wirelessly, there is no node, or the
        /// node has no signal reading; otherwise the normalized strength is cast to int.
        /// </summary>
        public int SignalStrength =>
            !_IsDetectedWirelessly || FittingNetworkNode == null || FittingNetworkNode.SignalStrength == null
                ? -1
                : (int)FittingNetworkNode.SignalStrength.NormalizedSignalStrength;

        /// <summary>
        /// Recomputed on every read, so it follows receiver changes without an explicit refresh.
        /// </summary>
        public DeviceConfiguration CurrentConfiguration => GetCurrentConfiguration();

        /// <summary>
        /// Constant for this type; real hardware is always behind it.
        /// </summary>
        public bool IsSimulated => false;

        public bool IsInDFUMode => FittingNetworkNode?.Mode == FittingNetworkNodeMode.Dfu;

        public bool IsFlexDevice => FittingNetworkNode?.IsFlexDevice ?? false;

        public bool IsDeviceCharging =>
            _IsDetectedWirelessly && FittingNetworkNode?.Mode == FittingNetworkNodeMode.Charging;

        /// <summary>
        /// Formats the node's DeviceId bytes as uppercase two-digit hex joined by dashes, e.g.
        /// bytes 0x0A, 0xFF give "0A-FF"; a null or empty id gives an empty string.
        /// </summary>
        public string DeviceId
        {
            get
            {
                var result = new StringBuilder();

                if (FittingNetworkNode?.DeviceId != null)
                {
                    for (int i = 0; i < FittingNetworkNode.DeviceId.Length; i++)
                    {
                        result.Append($"{FittingNetworkNode.DeviceId[i].ToString("x2").ToUpper()}-");
                    }
                }

                // Every byte appends a trailing dash, so the last one is trimmed here.
                return result.ToString().TrimEnd('-');
            }
        }

        public string AuthenticationToken
        {
            // Null when either the node or its token is missing.
            get => FittingNetworkNode?.AuthenticationToken?.ToString();
            // Parses the string with BleAuthenticationToken.CreateFromString and stores the result
            // on the node; unlike the getter this needs a non-null node.
            set { FittingNetworkNode.AuthenticationToken = BleAuthenticationToken.CreateFromString(value); }
        }

        /// <summary>
        /// False for a null node, so code that runs only when this is true can dereference
        /// FittingNetworkNode.
        /// </summary>
        public bool IsDetectableReceiverSupported => FittingNetworkNode?.ShouldHaveReceiverAttached ?? false;

        /// <summary>
        /// Created on the first SetDetectableReceiverData call and updated in place on later calls.
        /// </summary>
        public DetectableReceiverData ReceiverData { get; set; }

        /// <summary>
        /// Null when the node or its identity is absent.
        /// </summary>
        public byte[] BleDeviceIdentity => FittingNetworkNode?.DeviceIdentity?.BleDeviceIdentityBlob;

        public event Action ReceiverStatusChanged;
        public event Action ChargingStatusChanged;
        public event Action PhonePairingStatusChanged;
        public event Action BootStatusChanged;
        public event Action BatteryLevelChanged;
        public event Action SignalStrengthChanged;
        public event Action ButtonPushed;

        /// <summary>
        /// Order matters. SetValuesFromFittingNetworkNode must run first, because the DFU check
        /// reads the node mode and SetDetectableReceiverData reads DateModified, which that
        /// snapshot sets.
        /// </summary>
        public DeviceInformation(
            FittingNetworkNode fittingNetworkNode,
            bool isDetectedWireless,
            EarSide knownSide = EarSide.None,
            ReceiverData initialReceiverData = null
        )
        {
            FittingNetworkNode = fittingNetworkNode;
            _IsDetectedWirelessly = isDetectedWireless;
            _KnownDevice = knownSide != EarSide.None;
            SetValuesFromFittingNetworkNode();

            // In DFU mode the side taken from the node is replaced by the caller's knownSide,
            // which may be EarSide.None.
            if (IsInDFUMode)
            {
                ConnectedSide = knownSide;
            }

            if (IsDetectableReceiverSupported)
            {
                SetDetectableReceiverData(initialReceiverData);
            }

            // Only wirelessly detected nodes that do not use the Adp protocol get live updates.
            // All other instances keep their snapshot until UpdateValuesFromFittingNode is called.
            if (
                isDetectedWireless
                && FittingNetworkNode != null
                && fittingNetworkNode.Protocol != Protocols.Adp
            )
            {
                FittingNetworkNode.ModeChanged += OnModeChanged;
                FittingNetworkNode.BatteryLevelChanged += OnBatteryLevelChanged;
                FittingNetworkNode.CanAuthenticateChanged += OnCanAuthenticateChanged;
                FittingNetworkNode.ReceiverStatusChanged += OnReceiverStatusChanged;
                FittingNetworkNode.SignalStrengthChanged += OnSignalStrengthChanged;
                FittingNetworkNode.ButtonPressTimeChanged += OnButtonPushed;
            }
        }

        /// <summary>
        /// Returns the configuration of the current detected receiver.
        /// </summary>
        private DeviceConfiguration GetCurrentConfiguration()
        {
            // Falls back to Undefined when nothing below matches.
            DeviceConfiguration configuration = DeviceConfiguration.Undefined;

            // Without receiver detection the node's own configuration is used. With it, a valid
            // attached receiver is required, and the node is known to be non-null here.
            if (!IsDetectableReceiverSupported)
            {
                if (FittingNetworkNode?.DeviceConfiguration != null)
                {
                    configuration = FittingNetworkNode.DeviceConfiguration;
                }
            }
            else if (
                FittingNetworkNode.CurrentReceiverData != null
                && FittingNetworkNode.IsValidReceiverAttached
            )
            {
                if (FittingNetworkNode.CurrentReceiverData.ReceiverType == ReceiverType.Baha)
                {
                    configuration = DeviceConfiguration.Baha;
                }
                else
                {
                    // High and Normal both map to TwoReceivers and Low to OneLowPower; any other
                    // level leaves Undefined.
                    switch (FittingNetworkNode.CurrentReceiverData.PowerLevel)
                    {
                        case PowerLevel.High:
                            configuration = DeviceConfiguration.TwoReceivers;
                            break;
                        case PowerLevel.Low:
                            configuration = DeviceConfiguration.OneLowPower;
                            break;
                        case PowerLevel.Normal:
                            configuration = DeviceConfiguration.TwoReceivers;
                            break;
                        default:
                            break;
                    }
                }
            }

            return configuration;
        }

        private void SetDetectableReceiverData(ReceiverData initialReceiverData = null)
        {
            // Builds a new ReceiverData from the node's current receiver fields; it stays null
            // when the node reports no current receiver.
            ReceiverData currentReceiverData = null;
            if (FittingNetworkNode.CurrentReceiverData != null)
            {
                currentReceiverData = new ReceiverData()
                {
                    PowerLevel = FittingNetworkNode.CurrentReceiverData.PowerLevel,
                    Side = FittingNetworkNode.CurrentReceiverData.Side,
                    ReceiverType = FittingNetworkNode.CurrentReceiverData.ReceiverType,
                    TubeLength = FittingNetworkNode.CurrentReceiverData.TubeLength,
                    SerialNumber = FittingNetworkNode.CurrentReceiverData.SerialNumber,
                    RomVersion = FittingNetworkNode.CurrentReceiverData.RomVersion
                };
            }

            // The fallback applies only when no initial data was passed, a real modification date
            // was read, and the node's fitted receiver data passes IsValidReceiver.
            if (initialReceiverData == null
                && DateModified != DateTimeOffset.MinValue
                && IsValidReceiver(FittingNetworkNode.FittedReceiverData))
            {
                // If we received a disconnect event before the DateModified was populated with a valid value,
                // and we read a valid FittedReceiverData value, it means the device was previously in a fitted state,
                // and the event was fired due to some error. 
                // In this case, we must make the InitialReceiverData pick up the FittedReceiverData value
                initialReceiverData = FittingNetworkNode.FittedReceiverData;
            }

            // Initial receiver data, once set, is never replaced; later calls only fill it if it
            // is still null and always refresh the current data and status.
            if (ReceiverData == null)
            {
                ReceiverData = new DetectableReceiverData(currentReceiverData, FittingNetworkNode.ReceiverStatus, initialReceiverData);
            }
            else
            {
                if (ReceiverData.InitialReceiverData == null)
                {
                    ReceiverData.SetInitialReceiverData(initialReceiverData);
                }

                ReceiverData.SetCurrentDetectableReceiverData(currentReceiverData, FittingNetworkNode.ReceiverStatus);
            }
        }

        /// <summary>
        /// Valid means non-null, with an assigned side and a non-zero serial number. Null input
        /// returns false without logging; non-null invalid input is logged as an error.
        /// </summary>
        private bool IsValidReceiver(ReceiverData fittedReceiverData)
        {
            var result = fittedReceiverData != null
                && fittedReceiverData.Side != TransducerSide.Unassigned
                && fittedReceiverData.SerialNumber != 0;
            if(fittedReceiverData != null && !result)
            {
                CyveZoLogger.Instance.Log(
                    message: $"ReceiverData for {this.ConnectedSide} is not valid. Serial number is {fittedReceiverData.SerialNumber} and Side is {fittedReceiverData.Side}",
                    category: Category.Error);
            }
            return result;
        }

        private void SetValuesFromFittingNetworkNode()
        {
            // A null node or name gives a StringVersion built from null.
            DeviceName = new StringVersion(FittingNetworkNode?.DeviceName?.Trim());

            // XLSS is a bit messy with dates, so translate
            // them into a properly populated DateTime object 
            // here on the Ratatosk/Fuse side, before returning
            // to the caller

            if (FittingNetworkNode == null ||
                FittingNetworkNode.DateModified.DateTime == DeviceAccessLayerExtensions.BaseReferenceTime ||
                FittingNetworkNode.DateModified.LocalDateTime == DeviceAccessLayerExtensions.BaseReferenceTime ||
                FittingNetworkNode.DateModified.UtcDateTime == DeviceAccessLayerExtensions.BaseReferenceTime)
            {
                // We have no Date Modified returned from XLSS, so treat as a min value datetimeoffset
                DateModified = DateTimeOffset.MinValue;
            }
            else
            {
                // We have a valid DateModifed returned from XLSS, so process that one and store at the Device Access Layer level
                DateModified = FittingNetworkNode.DateModified.ToUniversalTime();
            }


            if (FittingNetworkNode != null)
            {
                // A valid attached receiver's side takes precedence over the side the node
                // detected.
                if (FittingNetworkNode.IsValidReceiverAttached)
                {
                    ConnectedSide = FittingNetworkNode.CurrentReceiverData.Side.ToEarSide();
                }
                else
                {
                    ConnectedSide = FittingNetworkNode.DetectedSide.ToEarSide();
                }

                // define node network states
                NetworkAddress = FittingNetworkNode.OwnProximityAddress?.ToString();
                // These addresses are not cleared when the node is null, so a later refresh with
                // no node keeps the previous values.
                OtherNetworkAddress = FittingNetworkNode.OtherAddress?.ToString();
            }
            else
            {
                ConnectedSide = EarSide.None;
            }

            // Must follow the address assignment above, because the paired state is derived from
            // OtherNetworkAddress.
            SetPairedState();
        }

        private void SetPairedState()
        {
            // "0" or null means no partner, giving Unassigned. Otherwise Side.Left gives Left and
            // every other side gives Right.
            if (OtherNetworkAddress == "0" || OtherNetworkAddress == null)
            {
                NetworkPairedState = PairedState.Unassigned;
            }
            else
            {
                NetworkPairedState =
                    FittingNetworkNode.Side == Side.Left
                        ? PairedState.Left
                        : PairedState.Right;
            }
        }

        private void OnCanAuthenticateChanged(
            object sender,
            FittingNetworkNode.CanAuthenticateChangedEventArgs e
        )
        {
            // A change in CanAuthenticate is reported as BootStatusChanged without passing the new
            // value.
            BootStatusChanged?.Invoke();
        }

        private void OnModeChanged(
            object sender,
            FittingNetworkNode.ModeChangedEventArgs e
        )
        {
            // In PhonePairedProtected and Charging modes the snapshot is not refreshed and keeps
            // the earlier values. Both events below are raised for every mode change regardless.
            if (
                FittingNetworkNode.Mode != FittingNetworkNodeMode.PhonePairedProtected
                && FittingNetworkNode.Mode != FittingNetworkNodeMode.Charging
            )
                SetValuesFromFittingNetworkNode();
            ChargingStatusChanged?.Invoke();
            PhonePairingStatusChanged?.Invoke();
        }

        private void OnBatteryLevelChanged(
            object sender,
            FittingNetworkNode.BatteryLevelChangedEventArgs e
        )
        {
            BatteryLevelChanged?.Invoke();
        }

        private void OnReceiverStatusChanged(
            object sender,
            FittingNetworkNode.ReceiverStatusChangedEventArgs e
        )
        {
            // Refreshes the receiver data before notifying, so subscribers read the updated
            // ReceiverData. No initial data is passed, so the fitted-data fallback can apply.
            SetDetectableReceiverData();
            ReceiverStatusChanged?.Invoke();
        }

        private void OnSignalStrengthChanged(
            object sender,
            FittingNetworkNode.SignalStrengthChangedEventArgs e
        )
        {
            SignalStrengthChanged?.Invoke();
        }

        private void OnButtonPushed(
            object sender,
            FittingNetworkNode.ButtonPressTimeChangedEventArgs e
        )
        {
            // Logged at information level before subscribers run.
            CyveZoLogger.Instance.Log(message: "PushToSelect:: Event raised from Ratatosk", category: Category.Information);
            ButtonPushed?.Invoke();
        }

        public override string ToString()
        {
            // Combines the snapshotted name with the live serial number.
            return $"{DeviceName} {SerialNumber}";
        }

        #region IDevice implementation

        /// <summary>
        /// Public way to re-take the snapshot; it does not rebuild the receiver data or resubscribe
        /// to events.
        /// </summary>
        public void UpdateValuesFromFittingNode()
        {
            SetValuesFromFittingNetworkNode();
        }

        /// <summary>
        /// Writes the side both locally and to the node. NetworkPairedState is not recomputed until
        /// the next snapshot refresh.
        /// </summary>
        public void SetSide(EarSide side)
        {
            ConnectedSide = side;
            FittingNetworkNode.Side = side.ToRatatoskSide();
        }

        /// <summary>
        /// Does nothing for non-flex devices.
        /// </summary>
        public void ChangeFlexDeviceName(string deviceName)
        {
            if (IsFlexDevice)
            {
                var previousName = DeviceName?.Name;
                DeviceName = new StringVersion(deviceName);

                // A name without a version is rejected with ArgumentException after DeviceName has
                // already been replaced.
                if (DeviceName.Version == null)
                {
                    throw new ArgumentException("deviceName must contain version");
                }

                // Logged as a warning with the previous and new names.
                CyveZoLogger.Instance.Log(
                    "FlexDevice",
                    message: $"{ConnectedSide} Change PP from {previousName} to {deviceName}",
                    category: Category.Warning
                );
            }
        }

        /// <summary>
        /// Detaches all six handlers; removing a handler that was never attached has no effect, so
        /// this also holds for instances that never subscribed.
        /// </summary>
        public void Dispose()
        {
            if (FittingNetworkNode != null)
            {
                FittingNetworkNode.ModeChanged -= this.OnModeChanged;
                FittingNetworkNode.BatteryLevelChanged -= this.OnBatteryLevelChanged;
                FittingNetworkNode.CanAuthenticateChanged -= this.OnCanAuthenticateChanged;
                FittingNetworkNode.ReceiverStatusChanged -= this.OnReceiverStatusChanged;
                FittingNetworkNode.SignalStrengthChanged -= this.OnSignalStrengthChanged;
                FittingNetworkNode.ButtonPressTimeChanged -= this.OnButtonPushed;
            }
        }

        public void ClearSerialNumber()
        {
        }

        #endregion
    }
}
