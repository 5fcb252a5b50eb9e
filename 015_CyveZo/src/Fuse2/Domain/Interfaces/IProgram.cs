using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.FittingRules.Interfaces;
using System;
using System.Collections.Generic;

namespace CyveZo.Fuse2.Domain.Interfaces
{
    /// <summary>
    /// One listening program for one ear. It holds gains, compression, MPO and display curves
    /// derived from the fitting rule.
    /// </summary>
    public interface IProgram
    {
        /// <summary>
        /// Link state stored as a short. Its encoding is not defined in this contract.
        /// </summary>
        short Linked { get; set; }

        /// <summary>
        /// Ear this program belongs to. Display names are built from it through
        /// GetDisplayNameFromLocation.
        /// </summary>
        EarSide Side { get; set; }

        /// <summary>
        /// Gets/sets the CompressionRatio curve.
        /// Remarks: Defines the nonlinearity for all frequency bands and input levels.
        /// It operates at four different compression threshold levels (T1-T4).
        /// The device supports multiple compression modes: K1, K2, K3 and K4.
        /// </summary>
        DomainCurve CompressionRatio { get; set; }

        /// <summary>
        /// Gets/sets the compression mode.
        /// Remarks: Defines how the model-based gain adjustments are applied to the device.
        /// </summary>
        CurveCompressionMode CurrentCompressionMode { get; set; }

        /// <summary>
        /// Gets/sets the gains curve. 
        /// Remarks: Frequency dependent gains curves define the device response for a given input level. 
        /// The gains curve is defined for four different compression threshold levels (T1-T4).
        /// The default gain calculation is model-based and controlled by a fitting rule.
        /// </summary>
        CurveCollection Gains { get; set; }

        /// <summary>
        /// Gets/sets the remote apps offsets for gains used during satisfy.
        /// </summary>
        CurveCollection GainsOffsetsFromApp { get; set; }

        /// <summary>
        /// Gets/sets the InitialGains curve collection. 
        /// Remarks: The frequency dependent gains curves define the device response for a given input level. 
        /// The gains curve is defined for four different compression threshold levels (T1-T4). 
        /// The default gain calculation is model-based and controlled by a fitting rule.
        /// </summary>
        CurveCollection InitialGains { get; set; }

        /// <summary>
        /// Gets/sets the responses curves. 
        /// Remarks: Defines the device response to a given input level. Also known as "Output Curve".
        /// This automatically update the Gains curve and takes the Coupler Gain into account.
        /// </summary>
        CurveCollection Responses { get; set; }

        /// <summary>
        /// Gets the responses in DBSPL
        /// </summary>
        CurveCollection ResponsesdbSPL { get; }

        /// <summary>
        /// Gets the DB HL values to display.
        /// </summary>
        CurveCollection DisplayTargets { get; }

        /// <summary>
        /// Gets the DB HL maximum values to display.
        /// </summary>
        CurveCollection DisplayMaximumGains { get; }

        /// <summary>
        /// Gets the DB SPL values to display.
        /// </summary>
        CurveCollection DisplayTargetsdbSPL { get; }

        /// <summary>
        /// Gets the DB SPL values to display.
        /// </summary>
        IAudiogramCurve DisplayAudiogramdbSPL { get; }

        /// <summary>
        /// Holds the CompressionRatio and Initial Gains curves when user toggles the clamping on and off, so we can get back the original curves.
        /// </summary>
        CurveCollection CompressionCurveStorage { get; set; }

        /// <summary>
        /// Gets/sets the FirstFitGain offsets
        /// </summary>
        CurveCollection FirstFitGainOffsets { get; set; }

        /// <summary>
        /// Gets/sets the maximum power output (MPO) curve.
        /// </summary>
        DomainCurve MPO { get; set; }

        /// <summary>
        /// Gets display in db HL of the Max MPO
        /// </summary>
        DomainCurve DisplayTargetMPO { get; }

        /// <summary>
        /// Gets display in DB HL of the Actual device max MPO values
        /// </summary>
        DomainCurve DisplayMaxMPO { get; }

        /// <summary>
        /// Gets display in DB HL of the current MPO values
        /// </summary>
        DomainCurve DisplayMPO { get; }

        /// <summary>
        /// Gains recorded when Satisfy first began. They are kept separately from
        /// SatisfyStartGains, so the original baseline survives later restarts.
        /// </summary>
        CurveCollection SatisfyInitialStartGains { get; set; }

        /// <summary>
        /// Gains at the start of the current Satisfy period. CalculateCR can use these, via
        /// SatisfyCurves, in place of the current gains.
        /// </summary>
        CurveCollection SatisfyStartGains { get; set; }

        /// <summary>
        /// Gains at the present point of Satisfy progression.
        /// </summary>
        CurveCollection SatisfyCurrentGains { get; set; }

        /// <summary>
        /// Compression ratio derived from the Satisfy start gains. It is read-only, so change the
        /// gains rather than this value.
        /// </summary>
        DomainCurve SatisfyStartCR { get; }

        /// <summary>
        /// Compression ratio derived from the current Satisfy gains. It is read-only.
        /// </summary>
        DomainCurve SatisfyCurrentCR { get; }

        /// <summary>
        /// Current Satisfy output expressed in dB SPL. It is read-only.
        /// </summary>
        CurveCollection SatisfyCurrentdbSPL { get; }

        /// <summary>
        /// Output curves matching SatisfyCurrentGains.
        /// </summary>
        CurveCollection SatisfyCurrentResponses { get; set; }

        /// <summary>
        /// Output curves matching SatisfyStartGains.
        /// </summary>
        CurveCollection SatisfyStartResponses { get; set; }

        /// <summary>
        /// Tinnitus sound generator output in dB SPL. It is set through SetupTsgOutputCurve.
        /// </summary>
        DomainCurve TsgOutPutCurveInDBSPL { get; }

        /// <summary>
        /// The same TSG output converted to dB HL for display.
        /// </summary>
        DomainCurve TsgOutputCurveInHL { get; }

        /// <summary>
        ///  The MPO acoustical value at 100 dBSPL/90dBHL across frequencies from the IM for this Program.
        /// </summary>
        DomainCurve MSGCurve { get; set; }

        /// <summary>
        /// MPO curve values in DB HL
        /// </summary>
        DomainCurve DisplayMSGCurve { get; }

        /// <summary>
        /// frequency responses of the gain clamping level
        /// </summary>
        DomainCurve MSGClampingCurve { get; set; }

        /// <summary>
        /// Should show the MSG Curve 
        /// - for 2cc - CT646 - API v80+
        /// - for Eva/EVA2/LFE - CT731 - for Eva 2.0 - Always show it
        /// </summary>
        bool ShowMSGCurve { get; }

        /// <summary>
        /// MSGClamping curve values in DB HL
        /// </summary>
        DomainCurve DisplayMSGClampingCurve { get; }

        /// <summary>
        /// Name shown for the program. ProgramDisplayNameLength is tracked separately.
        /// </summary>
        string DisplayName { get; set; }

        /// <summary>
        /// Flag identifieng whether a program is autorelatived or not
        /// </summary>
        bool IsAutorelated { get; set; }

        /// <summary>
        /// Read-only flag marking a DAI program.
        /// </summary>
        bool IsDAIProgram { get; }

        /// <summary>
        /// The displayed program's index in the Programs list (Plato programs are placed backwards)
        /// </summary>
        int ProgramIndex { get; set; }

        /// <summary>
        /// Environment this program was created from. Feature lookups combine it with feature ids.
        /// </summary>
        short EnvironmentId { get; set; }

        /// <summary>
        /// Features belonging to this program, kept apart from the product-wide
        /// IActiveProduct.Features.
        /// </summary>
        List<Feature> Features { get; set; }

        /// <summary>
        /// Set to true whenever a program displays non-targets.
        /// </summary>
        bool IsTargetFittedToGain { get; set; }

        /// <summary>
        /// This gets set as the UI (whether its HA2 or HI Fit) loads each program and checks the programname dist from the correct side.
        /// If they dont meet a global minimum, the UI searches for putting them over the limit using another method.
        /// </summary>
        int ProgramDisplayNameLength { get; set; }

        /// <summary>
        /// Fitting rule supplied through InitializeMembers. It cannot be set directly.
        /// </summary>
        IFittingRule FittingRule { get; }

        /// <summary>
        /// Product this program was initialized with through InitializeMembers.
        /// </summary>
        IActiveProduct GetActiveProduct();

        /// <summary>
        /// Releases the program's resources. Do not use the program afterwards.
        /// </summary>
        void Dispose();

        /// <summary>
        /// Initializes compression and gains. Gains are not taken below the minimum gain limit,
        /// normally the product's MinimumGainLimit.
        /// </summary>
        void InitializeCompGains(double minimumGainLimit);

        /// <summary>
        /// Initializes the MPO curve. SetMPOToMax then raises it to the device maximum.
        /// </summary>
        void InitializeMPO();

        /// <summary>
        /// when setting offsets, we need to remove the previous effect of the act set.
        /// Only applies to fuse 2 - special offsets set bReset = true!
        /// </summary>
        /// <param name="offsets">The offsets to apply to the gains.</param>
        /// <param name="bReset">Clears the initial gains so the offsets can be applied from the initial gains.</param>
        void ApplyOffsets(CurveCollection offsets, bool bReset = false);

        /// <summary>
        /// Calculates the CR from the suppliyed curves
        /// </summary>
        /// <param name="eCurves">Type of curve</param>
        void CalculateCR(SatisfyCurves eCurves = SatisfyCurves.Current);

        /// <summary>
        /// Copies all object references (not deep copies) from one program to another.
        /// </summary>
        /// <param name="program">Incoming program</param>
        /// <returns>status code</returns>
        /// <remarks>This method copies all object reference of a program to another. 
        /// </remarks>
        bool Copy(IProgram program);

        /// <summary>
        /// Performs a deep copy of the program
        /// </summary>
        object Clone();

        /// <summary>
        /// Force re calculation of the current gains from the initial values. Used for RIC21 minimum gain.
        /// </summary>
        void ForceToReCalculateGains(SatisfyCurves eCurves = SatisfyCurves.Current, CurveCollection newCurrentGains = null);

        /// <summary>
        /// Builds the display target curves. NAL-NL2 offsets are applied unless false is passed.
        /// </summary>
        void InitializeDisplayTargets(bool applyNALNL2Offsets = true);

        /// <summary>
        /// Gets if gain clamping is enabled.
        /// Normally, this activates the child parameter clamping curve checkbox setting,
        /// but Fuse 2 is the exception, showing the curve is different... 
        /// So, this method here will allow a different method to determine the visibility of the curve to apply to the signal
        /// </summary>
        /// <param name="clampingCurveVisibility">The parent param to use for the computation</param>
        /// <returns>Gain clamping can be performed</returns>
        bool IsGainClampingEnabled(bool clampingCurveVisibility = false);

        /// <summary>
        /// Gets the display MSG curve
        /// </summary>
        /// <param name="applyOffset">Apply the AR offsets to it</param>
        /// <returns>Clamping curve</returns>
        DomainCurve GetDisplayMSGClampingCurve(bool applyOffset = true);

        /// <summary>
        /// Tests if the program has the specified Feature with the provided value by feature ID.
        /// </summary>
        /// <param name="featureId">The featureId to check</param>
        /// <param name="featureValueId">The featurevalue Id from corFeatures.xml
        /// <example>
        /// EnvironmentId,CorFeatures.Directionality.Fixed_Directional.GUID
        /// </example>
        /// </param>
        /// <returns>True if the device has the given Feature and value is found</returns>
        bool HasFeatureWithValueSet(string featureId, string featureValueId);

        /// <summary>
        /// Tests if the program has the specified Feature with the provided value AVAILABLE by ENV and feature value ID.
        /// It doesnt matter what the value itself is - this will return true if the value is the provided one.
        /// </summary>
        /// <param name="featureId">The featureId to check</param>
        /// <param name="featureValueId">The featurevalue Id from corFeatures.xml
        /// <example>
        /// EnvironmentId,CorFeatures.TinnitusGenerator.GUID
        /// </example>
        /// </param>
        /// <returns>boolean indicating if the feature value is AVAILABLE or not</returns>
        bool HasFeatureWithValueAvailable(string featureId, string featureValueId);

        /// <summary>
        /// Tests if the program has the specified Feature by featureId
        /// </summary>
        /// <param name="featureId">The featureId to check</param>
        /// <returns>True if the device has the given Feature, false if it doesn't</returns>
        bool HasFeature(string featureId);

        /// <summary>
        /// Tests if the program has Bass Value Set
        /// </summary>
        /// <returns>True if the program has Bass Value Set, false if it does not</returns>
        bool HasBassValueSet();

        /// <summary>
        /// Tests if the program has Bass value available
        /// </summary>
        /// <returns>True if the program has Bass Value available, false if it doesnt</returns>
        bool HasBassValueAvailable();

        /// <summary>
        /// Determines if an available feature is on
        /// </summary>
        /// <param name="featureId">The feature id</param>
        /// <returns>Indicates if the feature if available and turned on</returns>
        bool IsFeatureAvailableAndOn(string featureId);

        /// <summary>
        /// Get the display name from the program location using a format
        /// </summary>
        /// <param name="format">Format for the location side.</param>
        string GetDisplayNameFromLocation(string format);

        /// <summary>
        /// Sets the TSG output curve. since its not normalized - we need this check
        /// </summary>
        /// <param name="tsgCurve">Tsg curve in dbSPL</param>
        void SetupTsgOutputCurve(DomainCurve tsgCurve);

        /// <summary>
        /// Sets up the initial gain, Gains and CR curves. This method could get some tweaked input paramters so we can avoid the double set of the initial gains.
        /// </summary>
        /// <param name="applyInitialGainsToGains">If the initial gains have to be applied to the current gains as well.</param>
        /// <param name="applyNALNL2Offsets">Apply nalnl2 offsets or not.</param>
        void SetupInitialGain(bool applyInitialGainsToGains = true, bool applyNALNL2Offsets = true);

        /// <summary>
        /// Set the devices MPO to max values.
        /// </summary>
        void SetMPOToMax();

        /// <summary>
        /// Updates all the variables which depend on a target. This method is called when the targets have been changed.
        /// </summary>
        /// <param name="rule">Used fitting rule</param>
        /// <param name="applyInitialGainsToGains">If InitialGains needs to be ApplyToGains</param>
        /// <param name="applyInitialMPOtoActualMPO">If the InitialMPO need to be applied to actualMPO</param>
        void UpdateTargetDependentProperties(IFittingRule rule, bool applyInitialGainsToGains = true, bool applyInitialMPOtoActualMPO = true);

        ///<summary>
        /// The environment will always be passed in to bring its properties into the new program
        /// and apply the things we want, such as clamping toggle to this program
        ///</summary>
        ///<param name="env">the environment being initialized</param>
        /// <param name="copyFeatures">Copy the features from the incomingProgram into the new program.
        /// Should only be set to true in the first load from an app-side to a mic-side.</param>
        void InitializeProgramEnvironment(DomainEnvironment env, bool copyFeatures = false);

        /// <summary>
        /// Process some of the data after loading it in from the host application and setup some variables.
        /// </summary>
        void ProcessLoadedValuesFromHost();

        /// <summary>
        /// Initiallizes program members
        /// </summary>
        void InitializeMembers(ISession session, IActiveProduct product, IFittingRule fittingRule);

        /// <summary>
        /// Adds the provided offset into the existing saved gain
        /// </summary>
        /// <param name="offsets">Offsets to be applied to the saved gain</param>
        void AddAppOffsetsToSavedGain(short[] offsets);

        /// <summary>
        /// Reports whether coupler corrections should be applied to this program's curves.
        /// </summary>
        bool ShouldApplyCouplerCorrections();

        /// <summary>
        /// Serializes the features of this program that are involved in remote fine-tuning.
        /// </summary>
        void SerializeRftFeatures();


        /// <summary>
        /// DetectableReceiver product setting.
        /// </summary>
        DetectableReceiverLoggingData DetectableReceiverLoggingData { get; set; }
    }
}
