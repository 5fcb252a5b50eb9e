using System;
using System.Collections.Generic;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DomainFeature.Interfaces;
using CyveZo.Fuse.DomainFeatures;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.Domain.DomainSupport.Interfaces;
using CyveZo.Fuse.FrameWorkController.Interfaces;
using CyveZo.Fuse.TextBaseWizard;
namespace CyveZo.Fuse.Domain.Interfaces
{
    public interface IActiveProduct
    {
        Object ExecuteCommandOnInstrument(string commandKey, params object[] parameters);
        /// <summary>
        /// Indicates whether the instrument is capable of wireless communication
        /// </summary>
        Boolean IsWireless { get; }
        /// <summary>
        /// The event args carry two programs, the old and the new one.
        /// </summary>
        event EventHandler<EventArgs<Program, Program>> CurrentProgramChanged;
        Boolean HasDeviceOption(DeviceOptions option);
        Boolean HasFeature(String featureId);
        ActiveProductState State { get; }
        Boolean Mute { get; set; }
        Boolean IsConnected { get; }
        EarSide EarSide { get; }
        /// <summary>
        /// Replacing the current program is one of the changes the features service treats as a
        /// whole-set change.
        /// </summary>
        Program CurrentProgram { get; set; }
        List<Program> AllPrograms { get; }
        /// <summary>
        /// A settable dictionary, so the whole feature set can be replaced rather than edited.
        /// </summary>
        Dictionary<string, Feature> AllFeatures { get; set; }
        CurveCollection RemOffsets { get; set; }
        SortedList<string, Environment> Environments { get; set; }
        InSituDomeTypes InSituDomeTypes { get; }
        Product ProductStore { get; }

        SysCurve GetMsgCurve();
        ProgramSlots AvailablePrograms { get; }
        ProgramSlots AccessoryPrograms { get; }
        ProgramSlots VirtualPrograms { get; }
        /// <summary>
        /// To load the Curve to the selected program only
        /// </summary>
        void LoadMSGCurve();
        void LoadMSGCurve(Program program);

        IFrameWorkController FrameWorkController { get; }
        IEnumerable<IFeature> GetFeatures(string environmentID);
        PowerBands GetCurveConfiguration();
        void ApplySpeechWeightedOffsets(CurveCollection curve, PowerBands powerBands);
        Boolean HasTsg { get; }
        void SetInitFree(Boolean value);

        /// <summary>
        /// Indicates that all commands in command History are sent immediately rather than cached in command History.
        /// </summary>
        /// <param name="value">Default is false.</param>
        /// <param name="isTransactionStarted">Set this to true to force all commands sent to the instrument to be cached in command History.</param>
        void SetInitFree(Boolean value, Boolean isTransactionStarted);
        
       
        /// <summary>Sets enabled state of push button or volume control for the feature being changed</summary>
        /// <param name="hiFeatureType">HiFeatureType enumerated value</param>
        /// <param name="enableOrDisable">boolean value indicates whether to enable (true) or disable (false) control</param>
        /// <param name="bSoundLevel">boolean value indicates whether to enable or disable VC state</param>
        void EnableOrDisableHearingInstrumentControls(PediatricHIFeatures hiFeatureType, Boolean enableOrDisable, Boolean bSoundLevel);

        Boolean IsPushButtonEnabled();

        Boolean IsVolumeControlEnabled();
        void SetCouplerCorfigFromInstrument(SysCurve curve);
        #region SATISFY

        int SatisfyProgress { get; }
        /// <summary>
        /// Read: "Is Satisfy Enabled"?
        /// Name conflicts with a production ID.
        /// </summary>
        Boolean IsSatisfyAvailable { get; }
        /// <summary>
        /// A separate setter from the read-only availability flag above.
        /// </summary>
        Boolean IsSatisfyEnabled { get; set; }
        Int16 SatisfyDurationPeriod { get; set; }
        Int16 SatisfyPerDay { get; set; }
        ObjectName SatisfyDurationPeriodText { get; }

        #endregion
        TextWizardCategories TBWCategories { get; }
        void ReloadResponses();

        /// <summary>
        /// A null index is the optional default.
        /// </summary>
        IProgram GetProgram(Int32? programIndex = null);

        bool HasMultiButtonSupport();

        VCState GetVCState();
        /// <summary>
        /// Writes one feature across all programs, not just the current one.
        /// </summary>
        void SetHiFeatureOnAllPrograms<T>(String featureId, T newValue);
        void SetProgramToNone(ProgramSlot slot);
    }
}
