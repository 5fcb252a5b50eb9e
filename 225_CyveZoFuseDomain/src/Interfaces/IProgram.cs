using CyveZo.Fuse.Common;
using CyveZo.Fuse.DomainFeature.Interfaces;
using CyveZo.Fuse.FittingRules;
using CyveZo.Fuse.TextBaseWizard;
using System;
using CyveZo.Fuse.DomainSupport;
using System.ComponentModel;

namespace CyveZo.Fuse.Domain.Interfaces
{
    /// <summary>
    /// Contract for one fitted hearing program: its curves, compression, targets and environment,
    /// plus commands routed to the instrument for its side.
    /// </summary>
    public interface IProgram : INotifyPropertyChanged
    {
        object ExecuteCommandOnInstrument(string commandKey, params object[] parameters);
        /// <summary>
        /// Raised with the previous and the new environment when Environment is replaced.
        /// </summary>
        event EventHandler<EventArgs<Environment, Environment>> EnvironmentChanged;
        event EventHandler FittedEventHandler;
        bool IsDisabledAccessoryProgram { get; set; }

		/// <summary> Get the fitted side of the instrument. </summary>
        EarSide Side { get; }
        short AuralMode { get; set; }
        CurveCompressionMode CurrentCompressionMode { get; set; }

        /// <summary> True if the program is currently being reloaded (shown as a Corsi wheel). </summary>
        bool IsReloading { get; }
        /// <summary>
        /// Limits, Linked and ScreenLinked are stored as short, so callers pass the numeric value
        /// and not a bool.
        /// </summary>
        short Limits { get; set; }
        short Linked { get; set; }
        /// <summary>
        /// Location is unsigned, so a program position can never be negative.
        /// </summary>
        ushort Location { get; set; }
        short ScreenLinked { get; set; }
        void SetMPOToMax();

        /// <summary> Calculated MPO </summary>
        CurveCollection MPO { get; set; }
        /// <summary>
        /// CR holds the compression ratios that CalculateCR computes for the chosen Satisfy curves.
        /// </summary>
        CurveCollection CR { get; set; }

        /// <summary> Original unadjusted (i.e. not influenced by 80 dB SPL) gain. </summary>
        CurveCollection InitialGains { get; }
        /// <summary>
        /// Gains is writable while InitialGains is read-only, so adjustments go to Gains and
        /// InitialGains keeps the start point.
        /// </summary>
        CurveCollection Gains { get; set; }

        /// <summary> Gains in HL </summary>
        CurveCollection Responses { get; }

        /// <summary> Gains in dB SPL </summary>
        CurveCollection Outputs { get; }
        /// <summary>
        /// The display curves are read-only; they are derived, and InitializeDisplayTargets builds
        /// the targets.
        /// </summary>
        CurveCollection OutPutDisplayTargets { get; }
        CurveCollection DisplayTargetMPO { get; }
        CurveCollection DisplayMaxMPO { get; }

        /// <summary> MPO to display in fit page. </summary>
        CurveCollection DisplayMPO { get; }
        /// <summary>
        /// The Satisfy sets hold a start and a current state, so the current one can be compared
        /// with or reset to where the session began.
        /// </summary>
        CurveCollection SatisfyInitialStartGains { get; }
        CurveCollection SatisfyStartGains { get; set; }
        CurveCollection SatisfyCurrentGains { get; set; }
        CurveCollection SatisfyStartCR { get; }
        CurveCollection SatisfyCurrentCR { get; }
        CurveCollection SatisfyCurrentOutputs { get; }

		/// <summary> Gains used to make the <see cref="SatisfyCurrentOutputs"/> during Satisfy. </summary>
		CurveCollection SatisfyCurrentResponses { get; }
        
		/// <summary> Gains used to make the <see cref="SatisfyStartGains"/> abs. </summary>
		CurveCollection SatisfyStartResponses { get; }
        /// <summary>
        /// The TSG output curve is offered in dB SPL and in HL, and SetupTsgOutputCurve supplies
        /// its source.
        /// </summary>
        SysCurve TsgOutPutCurveInDBSPL { get; }
        SysCurve TsgOutputCurveInHL { get; }

		/// <summary> Get or set the MSG curve. </summary>
        SysCurve MSGCurve { get; set; }
        /// <summary>
        /// DisplayName goes with ProgramDisplayNameLength, which is kept separately and settable.
        /// </summary>
        string DisplayName { get; set; }
        bool IsInitialFitInProgess { get; set; }
        CurveCollection DisplayTargets { get; }
        bool ShowMSGCurve { get; }

        /// <summary>Flag to identify if the program is a DAI program</summary> 
        bool IsDAIProgram { get; }

        /// <summary>Flag to identify if the fitting is in progress</summary> 
        bool IsFitting { get; }
        /// <summary>
        /// Two members differ only in letter case, IsDAIProgram and IsDaiProgram; both exist in the
        /// contract and must be implemented separately.
        /// </summary>
        bool IsDaiProgram { get; }
        int ProgramIndex { get; set; }
        int ProgramDisplayNameLength { get; set; }

        /// <summary> Get the attached environment. </summary>
        Environment Environment { get; set; }
        /// <summary>
        /// FittingRule is the rule ReloadResponses applies; RuleInfo is the preference value it is
        /// chosen from.
        /// </summary>
        FittingRule FittingRule { get; set; }
        RulePreferenceValue RuleInfo { get; }

        /// <summary> Get the active product from the session, in validation mode returns ActiveProductInValidation. </summary>
        ActiveProduct GetActiveProduct();
        bool IsAutorelated { get; set; }
        /// <summary>
        /// Dispose is declared here and not inherited from IDisposable, so a using block cannot
        /// call it through this interface.
        /// </summary>
        void Dispose();

		/// <summary> Apply the <see cref="FittingRule"/> to the <see cref="Responses"/> and return a calculate the output curves. </summary>
        void ReloadResponses(SatisfyCurves eCurves = SatisfyCurves.Both);
        /// <summary>
        /// The Initialize and Setup methods prepare gains, MPO and targets for an initial fit.
        /// </summary>
        void InitializeCompGains();
        void InitializeMPO();
        /// <summary>
        /// Start returns a communication status, because starting a program can involve the
        /// instrument.
        /// </summary>
        CommunicationStatusMessage Start();
        void ApplySolution(TextWizardSolution solution);
        void ApplyFeatures(TextWizardSolutionFeatureChanges FeatureChanges);
        void ApplyEVFTFeature(FeatureChange featureChange);
        void ApplyOffsets(CurveCollection Offsets);
        /// <summary>
        /// SatisfyCurves.Both is the default, so calls without an argument recalculate start and
        /// current curves.
        /// </summary>
        void CalculateCR(SatisfyCurves eCurves = SatisfyCurves.Both);
        /// <summary>
        /// Copy takes the concrete Program and not IProgram, and its bool result tells whether the
        /// copy happened.
        /// </summary>
        bool Copy(Program program);

		/// <summary> Clone this program slot including settings. </summary>
        object Clone();
        /// <summary>
        /// ForceToReCalculateGains recalculates even when nothing marks the gains as changed, for
        /// the chosen Satisfy curves.
        /// </summary>
        void ForceToReCalculateGains(SatisfyCurves eCurves = SatisfyCurves.Both);
        void InitializeDisplayTargets();
        bool IsGainClampingEnabled();

		/// <summary> Get a formated string with the program slot and the environment name. </summary>
        string GetDisplayNameFromLocation(string format);
        /// <summary>
        /// The TSG curve is passed in; it is not loaded here.
        /// </summary>
        void SetupTsgOutputCurve(SysCurve tsgCurve);
        void SetupInitialGain();
        void InitializeTargetRuleForInititalFit();
        /// <summary>
        /// LoadMsgCurve returns the MSG curve; ShowMSGCurve decides whether it is shown.
        /// </summary>
        SysCurve LoadMsgCurve();
    }
}
