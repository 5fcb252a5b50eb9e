using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.FittingRules.Interfaces;
using System;
using System.Collections.Generic;

namespace CyveZo.Fuse2.Domain.Interfaces
{
    /// <summary>
    /// This class impements the ActiveProduct object 
    /// </summary>
    public interface IActiveProduct
    {
        /// <summary>
        /// Defines whether the active device supports multiple compression modes in the current configuration.
        /// </summary>
        bool SupportsMultipleCompressionModes { get; }

        /// <summary>
        /// Determines if the current config support multiple compression.
        /// </summary>
        bool SupportsMultipleCompressionModesInCurrentConfiguration { get; }

        /// <summary>
        /// Gets/sets the Device External ID with BC version
        /// </summary>
        string DeviceIDWithVersion { get; set; }

        /// <summary>
        /// Raw DFS payload as held on the product. Its format is not parsed here, so treat it as an
        /// opaque string and pass it through unchanged.
        /// </summary>
        string RawDFSData { get; set; }

        /// <summary>
        /// Gets  a flag indicating a wireless product
        /// </summary>
        bool IsWireless { get; }

        /// <summary>
        /// Gets  a flag indicating a rechargeable product
        /// </summary>
        bool IsRechargeable { get; }

        /// <summary>
        /// Tests if the device has the specified option
        /// </summary>
        /// <param name="deviceOption">The feature to check</param>
        /// <returns>True if the device has the given option, false if it doesn't</returns>
        bool HasDeviceOption(DeviceOptions deviceOption);

        /// <summary>
        /// Tests if the device has the specified Feature by featureId
        /// </summary>
        /// <param name="featureId">The featureId to check</param>
        /// <returns>True if the device has the given Feature, false if it doesn't</returns>
        bool HasFeature(string featureId);

        /// <summary>
        /// Gets the connection state of this device
        /// </summary>
        ActiveProductState State { get; }

        /// <summary>
        /// Gets a flag indicating if this device is connected
        /// </summary>
        bool IsConnected { get; }

        /// <summary>
        /// Gets the earSide of earCanal that this active product is fitting
        /// </summary>
        EarSide EarSide { get; }

        /// <summary>
        /// Gets the Vent offsets based on the Tube/Dome Selection.
        /// </summary>
        CurveCollection RemOffsets { get; set; }

        /// <summary>
        /// Gets the MaxMPO of the active device.
        /// </summary>
        DomainCurve MaxMPOValues { get; set; }

        /// <summary>
        /// Gets/Sets the minimum gain limit of the device.
        /// </summary>
        double MinimumGainLimit { get; set; }

        /// <summary>
        /// Gets/Sets the maximum gain limit of the device.
        /// </summary>
        CurveCollection MaximumGains { get; set; }

        /// <summary>
        /// gets/sets CorFig Corrections from MES and is loaded when the session starts. This is a set of left and right 2CC Acoustic Coupler curves (representing a set of left and right earmolds or sound tube assembly).
        /// Remarks: Every MES device can not only measure a user's insertion gain but, also a set of Couplerparameters representing a particular earmold or sound tube assembly connected to that device.
        /// Together with an associated $gain curve,a CorFig actually represent the acoustic footprint for the device when used with a particular earmold.
        /// A $CorFig varies over frequency. The $gain curve may vary, even with a fixed earmold or sound tube.
        /// Additionally wearing an earmold (as oppose to not wearing it) and FONO Estimation may affect these footprint curves.
        /// A set of left and right CorFig will be loaded into Domain when a session starts via Session.StartSession().
        /// $CorFig curves will always be available for some of the latest MES products. However, be advised that their performances may vary.
        /// For other MES products, either $CorFig values are not available or derived values are used because the device is unable to measure the Corfig.
        /// Acoustic Coupler curve can be averaged over multiple devices, takes Fono/Unoccluded Ear measurement to zero out unobstructed test device when earmold is inserted.
        /// </summary>
        DomainCurve CorfigCorrection { get; set; }

        /// <summary>
        /// Option bits as a plain int. Individual options are queried through HasDeviceOption
        /// rather than by reading this value directly.
        /// </summary>
        int Options { get; set; }

        /// <summary>
        /// The product reference from Domain.
        /// </summary>
        IProduct ProductStore { get; }

        /// <summary>
        /// Apply Speech weighted offsets for frequency above 2000 Hz
        /// </summary>
        void ApplySpeechWeightedOffsets(CurveCollection curve);

        /// <summary>
        /// Indicates if this Active Product has a Tsg.
        /// </summary>
        bool HasTsg { get; }

        /// <summary>
        /// Indicates if the option Satisfy is enabled
        /// </summary>
        bool IsSatisfyAvailable { get; }

        /// <summary>
        /// Indicates if SmartSatisfy (that is where pre-sat levels mapped into the IM) is enabled
        /// </summary>
        bool IsSatisfyEnabled { get; }

        /// <summary>
        /// Gets the number of days per month for Satisfy period
        /// </summary>
        short SatisfyPerDay { get; set; }

        /// <summary>
        /// Gets the direction of satisfy. ( Decrease or Increase)
        /// </summary>
        SatisfyDirection SatisfyDirection { get; set; }

        /// <summary>
        /// Gets the satisfy percentage = min(100, max(0, SatisfySpeed + SatisfyGainPercentage)).
        /// </summary>
        short SatisfyGainPercentage { get; set; }

        /// <summary>
        /// Gets display string for the satisfy duration period
        /// </summary>
        ObjectName SatisfyDurationPeriodText { get; }

        /// <summary>
        /// Gets and sets the SerialNumber
        /// </summary>
        string SerialNumber { get; set; }

        /// <summary>
        /// List of all all programs that this active produc supports
        /// </summary>
        List<IProgram> AllPrograms { get; }

        /// <summary>
        /// The programs the product makes available to the fitting.
        /// </summary>
        IEnumerable<IProgram> AvailablePrograms { get; }

        /// <summary>
        /// Removes the feature of the given ID from the instrument's features.
        /// </summary>
        void RemoveInstrumentFeature(string featureId);

        /// <summary>
        /// Gets and sets the feature by environment. 
        /// This is set when loading from storage or a setting the profile plan.
        /// </summary>
        List<DomainEnvironment> SupportedEnvironments { get; set; }

        /// <summary>
        /// Gets and sets the product featureset that eventually get serialize at the end of the session
        /// </summary>
        List<Feature> Features { get; set; }

        /// <summary>
        /// Sets the connection status
        /// </summary>
        /// <param name="state">State to set</param>
        void SetConnectionStatus(ActiveProductState state);

        /// <summary>
        /// Get/sets teh fitting rule
        /// </summary>
        IFittingRule FittingRule { get; set; }

        /// <summary>
        /// Wireless products can be fit for disposable earmold or to traditional earmold. This property
        /// tells the fitting rule the earmold type to use for this device.
        /// </summary>
        CouplerTypes CouplerType { get; set; }

        /// <summary>
        /// Gets all fitting gain objects for this product
        /// </summary>
        CurveCollection GetDisplayMaximumGains(bool addOffset = true);

        /// <summary>
        /// Gets the gain clamping curve. Factors in 2CC offsets if applicable.
        /// </summary>
        DomainCurve MSGClampingCurve { get; }

        /// <summary>
        /// This is a 2-bit value that tells the fitting rules what stimulus type the fitting should be based on.
        /// It is set on the ActiveProduct, because the adjustment rules are saved on that
        /// It is initial set in the profile plan for each side, but it can be changed in Fuse with 2 calls: (both needs to be called)
        /// ActiveProduct.StimulusType = _;
        /// FR.RecommendedGains.MainFittingRuleObject.StimulusType = _;
        /// </summary>
        StimulusTypes StimulusType { get; set; }

        /// <summary>
        /// gets/sets the Corfig Curve. This is an Acoustic Coupler curve. 
        /// Remarks: Some MES devices can not only measure a user's insertion gain but, also a coupler parameter representing a particular earmold.
        /// Together with an associated gain curve,a CorFig actually represent the acoustic footprint of that device. 
        /// It is strongly tied with the earmold used on the MES device, i.e., alter this curve (e.g. put on or off an earmold) will introduce change to the gain curve as well.
        /// Additionally wearing an earmold (as oppose to not wearing it) and FONO Estimation may affect the footprint curves as well. 
        /// </summary>
        DomainCurve CouplerCorfig { get; set; }

        /// <summary>
        /// Same as @CouplerCorfig except this is 2cc modified corfig.
        /// </summary>
        DomainCurve TwoccCouplerCorfig { get; set; }

        /// <summary>
        /// When calling SetupInitialGain, we set the targets and im stuff based on where it came from
        /// </summary>
        DFSSource SourceDFS { get; set; }

        /// <summary>
        /// Very first fit assignment of gains. If the Device hasnt been fit yet. This is evaep gains or Targets-blahz
        /// </summary>
        DomainCurve RecommendedFirstFitGainOffset { get; set; }

        /// <summary>
        /// Gets set  the device Vent Selection.
        /// </summary>
        VentFeatureValue VentFeatureValue { get; set; }

        /// <summary>
        /// Tube_Size feature. Returns the FeatureValue.GuID
        /// </summary>
        FeatureValue DomeValue { get; set; }

        /// <summary>
        /// Gets set  the device Tube Selection.
        /// </summary>
        TubeFeatureValue TubeFeatureValue { get; set; }

        /// <summary>
        /// We calculate a BandsQuantityValue when we're about to send to the device.
        /// </summary>
        string BandsQuantityValue { get; set; }

        /// <summary>
        /// We send to device if the featureValue is set. The submitted value needs to be casted to an integer number so to set the maximum gain.
        /// </summary>
        string MaxGainValue { get; set; }

        /// <summary>
        ///  We send to device if the featureValue is set. The submitted value needs to be casted to an integer number so to set the maximum Output.
        /// </summary>
        string MaxOutputValue { get; set; }

        /// <summary>
        /// LED Light Pattern
        /// </summary>
        LedLightPattern LEDLightPattern { get; set; }

        /// <summary>
        /// Cros Bi-Cros mode
        /// </summary>
        CrosBiCrosModes CrosBiCrosMode { get; set; }

        /// <summary>
        /// Indicates if the Acc is enabled or not
        /// </summary>
        AccelerometerOptions AccelerometerOptions { get; set; }

        /// <summary>
        /// Indicates if the Acc is enabled or not
        /// </summary>
        bool IsAccelerometerEnabled();

        /// <summary>
        /// Indicates if hands free is enabled or not for EvaTone devices
        /// </summary>
        bool HandsFreeEnabled { get; set; }

        /// <summary>
        /// Indicates if Ble Audio is enabled or not
        /// </summary>
        bool BleAudioEnabled { get; set; }

        /// <summary>
        /// Indicates if the device is Flex's or not.
        /// </summary>
        bool IsFlexDevice { get; set; }

        /// <summary>
        /// Indicates the type of the Callano
        /// </summary>
        CallanoTypes CallanoType { get; set; }

        /// <summary>
        /// Gets the device name of the Callano.
        /// </summary>
        string CallanoDeviceName { get; set; }

        /// <summary>
        /// Gets the pairingInfo of the CI.
        /// </summary>
        string CallanoPairingInfo { get; set; }

        /// <summary>
        /// gets the modified callano Own ID to transmit to the Device.
        /// </summary>
        string CallanoModifiedOwnId { get; set; }

        /// <summary>
        /// Gets and sets the Vent offset curves. 
        /// Remarks: These curves are dependent on whether an open-fit earmold (together with the tube selection) is used and how deep it is inserted.
        /// It also depends on the MES device and differs between a left and right curve.
        /// </summary>
        DomainCurve VentOffsets { get; set; }

        /// <summary>
        /// gets/sets Coupler 2cc offsets.
        /// Remarks: In COUPLER2CC mode, the motor helps the device perform its initial small level hearing impaired slot estimations and occ test level measurements.
        /// This can happen without first having to create a 2cc coupler matrix. 
        /// Coupler 2cc offset is generated from the difference between the 2CC measured values (HA coupler) and head normalized values.
        /// Because of the low voltage on the IFS, only small hand-held couplers with small volume will work with this functionality.
        /// For larger volume couplers the device is not able to deliver proper frequency response. 
        /// </summary>
        DomainCurve Coupler2ccOffsets { get; set; }

        /// <summary>
        /// The fitting session key, obtained from the session
        /// </summary>
        string FittingSessionKey { get; set; }

        /// <summary>
        /// Token used to authenticate the connection to the device. It sits beside
        /// FittingSessionKey, but the two are set independently.
        /// </summary>
        string ConnectionAuthenticationToken { get; set; }

        /// <summary>
        /// Current configuration of the device
        /// </summary>
        DeviceConfiguration CurrentConfig { get; }

        /// <summary>
        /// Applies the speech weighted offsets to the given MSG curve.
        /// </summary>
        /// <param name="msgCurve">MSG curve to update.</param>
        void ApplySpeechWeightedOffsetsToMsg(ref DomainCurve msgCurve);

        /// <summary>
        /// Sets the current configuration in activeproduct.
        /// </summary>
        /// <param name="currentConfig">Device configuration to set.</param>
        void SetCurrentConfig(DeviceConfiguration currentConfig);

        /// <summary>
        /// Reports whether a remote fine-tuning session can be started. When it cannot, the
        /// returned RftRestriction says which restriction applies.
        /// </summary>
        RftRestriction CanMakeRemoteFineTuningSession();

        /// <summary>
        /// Serializes the features involved in remote fine-tuning. IProgram has its own
        /// SerializeRftFeatures for the per-program features.
        /// </summary>
        void SerializeRftFeatures();

        /// <summary>
        /// Determies if the device can be reconfigured.
        /// </summary>
        bool CanBeReconfigured { get; }

        /// <summary>
        /// Determines if the device would support multiple programs in the given configuration.
        /// </summary>
        /// <param name="config">Device configuration.</param>
        /// <returns>A boolean indicating if it supports multiple programs in the given configuration.</returns>
        bool SupportsMultipleCompressionModesInGivenConfiguration(DeviceConfiguration config);

        /// <summary>
        /// Gets the recommended Frequency lowering value.
        /// </summary>
        string RecommendedFrequencyLoweringValue { get; }

        /// <summary>
        /// Gets the gain frequencies (sent to device)
        /// </summary>
        short[] GainFrequencies { get; }

        /// <summary>
        /// Processes vent feature value and updates Tube, Vent and Dome if needed.
        /// </summary>
        void ProcessVentFeatureValue();

        /// <summary>
        /// Target offsets for mirroring (if applicable). This is set in the profile plan.
        /// </summary>
        CurveCollection ProductTargetOffsets { get; set; }

        /// <summary>
        /// Speech Weighted Gain Offsets (Mapped into LI, MI, HI + the speechweighting) from Device (only if in speech weighted mode).
        /// </summary>
        CurveCollection SpeechWeightedOffsets { get; }

        /// <summary>
        /// Transposes speech weighted offsets.
        /// </summary>
        CurveCollection SpeechWeightedOffsetsOutput { get; }

        /// <summary>
        /// Processes speech weighted offsets and occ tests and saves them into the ActiveProduct.
        /// </summary>
        void ProcessProductTargetOffsets();

        /// <summary>
        /// Gets the firmware version.
        /// </summary>
        Version GetFirmwareVersion();

        /// <summary>
        /// Get the firmware version to be displayed.
        /// </summary>
        string GetDisplayFirmwareVersion();

        /// <summary>
        /// Filters the features by the given major firmware version.
        /// </summary>
        /// <param name="currentMajorFWVersion">Major firmware version of the device.</param>
        void FilterFeaturesByMajorVersion(int currentMajorFWVersion);

        /// <summary>
        /// Indicates if detectable receiver is supported or not
        /// </summary>
        bool IsDetectableReceiverSupported { get; }

        /// <summary>
        /// Gets and sets the network address
        /// </summary>
        string NetworkAddress { get; set; }

        /// <summary>
        /// Gets and sets the other network address (for binaural). Will be empty string if monaural.
        /// </summary>
        string OtherNetworkAddress { get; set; }

        /// <summary>
        /// Gets and sets the device identity for MDD.
        /// </summary>
        byte[] BleDeviceIdentity { get; set; }

        /// <summary>
        /// Gets and sets the current CDI Name
        /// </summary>
        string CurrentCDIName { get; set; }

        /// <summary>
        /// Gets and sets the hearing aid hardware private label.
        /// </summary>
        int PrivateLabel { get; set; }

        /// <summary>
        /// Gets and sets the firmware version of the device
        /// </summary>
        string FirmwareVersion { get; set; }

        /// <summary>
        /// Gets and sets the firmware update data
        /// </summary>
        FirmwareUpdateData FirmwareUpdateData { get; set; }

        /// <summary>
        /// A specific product setting that specifies if the pairing between two devices (identified by the network address) should be used.
        /// </summary>
        bool? BimodalPairingEnabled { get; set; }
    }
}
