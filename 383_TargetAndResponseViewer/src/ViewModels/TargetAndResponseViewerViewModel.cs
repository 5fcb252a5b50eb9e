/*
 * Builds, for one ear, an ordered list of expandable curve sections that show how the current
 * program's curves pass through the fitting pipeline: fitting-rule targets, initial gains, gains
 * sent to and accepted by the device, device and domain responses, displayed responses, MPO,
 * audiogram targets, real-ear curves and RECD/REUG data. The constructor resolves the current
 * program from the parent's programs handler and the active product, and throws if either lookup
 * fails. Initialize then calls the Create methods in a fixed order; most of them append one
 * section to CurveSectionData, and a few skip when their data is absent. The expanded-state get
 * and set methods map flags to sections by list position, so they depend on that order staying the
 * same.
 */
using Prism.Mvvm;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.FittingRules;
using CyveZo.XPlatform.FittingRules.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace TargetAndResponseViewer.ViewModels
{
    /// <summary>
    /// Every Create method reads its curves from the single program resolved in the constructor,
    /// mostly through its TRVProperties lookup keyed by TRV_CurveType.
    /// </summary>
    public class TargetAndResponseViewerViewModel : BaseViewModel
    {
        #region Private Properties
        
        /// <summary>
        /// Backing field for CurrentProgram.
        /// </summary>
        private Program _CurrentProgram;

        /// <summary>
        /// Backing field for Parent
        /// </summary>
        private MainWindowViewModel _Parent;
        
        /// <summary>
        /// Backing field for EarSide.
        /// </summary>
        private EarSide _EarSide;

        /// <summary>
        /// Backing field for Title.
        /// </summary>
        private string _Title;
        #endregion Private Properties

        #region Public Properties

        /// <summary>
        /// The section properties below stay null until Initialize runs the matching Create method,
        /// and they also stay null when that method returns early.
        /// </summary>
        public CurveCollectionSectionViewModel Targets { get; set; }

        public CurveCollectionSectionViewModel InitialGains { get; set; }

        public CurveCollectionSectionViewModel GainsToDevice { get; set; }

        public CurveCollectionSectionViewModel GainsFromDevice { get; set; }

        public CurveCollectionSectionViewModel ResponsesDevice { get; set; }

        public CurveCollectionSectionViewModel ResponsesDomain { get; set; }
        
        /// <summary>
        /// Assigned only when the program's SatisfyCurrentGains collection holds at least one
        /// curve.
        /// </summary>
        public CurveCollectionSectionViewModel AcceptanceManagerSection { get; set; }

        public CurveCollectionSectionViewModel GainsDomain { get; set; }

        public CurveCollectionSectionViewModel TargetsDisplay { get; set; }

        public CurveCollectionSectionViewModel MPODisplay { get; set; }

        /// <summary>
        /// Assigned only when the current program has a fitting rule.
        /// </summary>
        public CurveCollectionSectionViewModel AudiogramAndTargetsDisplay { get; set; }

        public CurveCollectionSectionViewModel GainsDeviceFitPageSection { get; set; }

        public CurveCollectionSectionViewModel ResponsesDeviceFitPageSection { get; set; }

        /// <summary>
        /// Assigned only when the current program has a fitting rule; its headline curve collection
        /// is null and it only lists items.
        /// </summary>
        public CurveCollectionSectionViewModel AutoREMCurvesSection { get; set; }

        /// <summary>
        /// Always created by CreateRECDREUGSections, but it joins CurveSectionData only when the
        /// parent has a fitting rule handler.
        /// </summary>
        public CurveCollectionSectionViewModel RECDREUGCurvesSection { get; set; }

        /// <summary>
        /// Holds the sections in display order, in the same sequence as the Create calls in
        /// Initialize. It is created empty in the constructor, so the expanded-state methods work
        /// before Initialize and then see zero sections.
        /// </summary>
        public ObservableCollection<CurveCollectionSectionViewModel> CurveSectionData { get; set; }


        /// <summary>
        /// Gets or sets a side as EarSide
        /// </summary>
        public EarSide EarSide
        {
            get
            {
                return _EarSide;
            }
            set
            {
                // Changing the side after construction does not resolve the current program again;
                // the program stays the one the constructor found for the original side.
                SetProperty(ref _EarSide, value);
            }
        }

        /// <summary>
        /// Gets or sets a side as string in UI
        /// </summary>
        public string Title
        {
            get
            {
                return _Title;
            }
            set
            {
                // The constructor fills this from side.ToString(), so the caption is the enum
                // member name of the ear.
                SetProperty(ref _Title, value);
            }
        }
        #endregion Public Properties


        #region Constructor
        
        /// <summary>
        /// Initializes a new instance of the TargetAndResponseViewerViewModel class.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="side"></param>
        public TargetAndResponseViewerViewModel(MainWindowViewModel parent, EarSide side) : base()
        {
            // Both fields are set directly, before any lookup, because the program resolution
            // below needs the parent and the side.
            this._EarSide = side;
            this._Parent = parent;

            this.Title = side.ToString();

            // Each null-conditional step falls back to -1 when the parent, its programs handler or
            // the current UI program is missing. Any index below 1 is rejected, so a missing
            // program and an index of 0 both throw here.
            var curProgramIndex = this._Parent?.ProgramsHandler?.GetCurrentUIProgram(this._EarSide)?.ProgramIndex ?? -1;
            if (curProgramIndex < 1)
            {
                throw new ArgumentNullException("Unable to Load TargetResponse Viewer - No Current Program Index Found");
            }

            // The pattern match runs the lookup only when GetActiveProduct returns an
            // ActiveProduct; otherwise _CurrentProgram stays null and the check below throws.
            if (this._Parent?.SessionPropertiesAPI?.GetActiveProduct(this._EarSide) is ActiveProduct activeProduct)
            {
                // FirstOrDefault takes the first program whose index matches. The as-cast yields
                // null when that entry is not a Program, which also ends in the throw below.
                this._CurrentProgram = activeProduct.AllPrograms.FirstOrDefault(p => p.ProgramIndex == curProgramIndex) as Program;
            }

            // Once this check passes, _Parent and its SessionPropertiesAPI are known to be
            // non-null, because both were needed to reach this point; later methods use them
            // without null checks.
            if (this._CurrentProgram == null)
            {
                throw new ArgumentNullException("Unable to Load TargetResponse Viewer - No Current Program Found");
            }
            this.CurveSectionData = new ObservableCollection<CurveCollectionSectionViewModel>();
        }

        #endregion Constructor

        #region Public and Internal Members
            
        /// <summary>
        /// The IsInitialized guard stops a second call from appending duplicate sections. The flag
        /// is set before the sections are built, so a nested call during building also does
        /// nothing.
        /// </summary>
        public override void Initialize()
        {
            if (!this.IsInitialized)
            {
                base.Initialize();
                this.IsInitialized = true;

                // Call order sets the order of CurveSectionData. The acceptance-manager,
                // audiogram, REM and RECD/REUG steps can add nothing, which shifts the index of
                // every later section.
                this.CreateTargetsSection();
                this.CreateInitialGainsSection();
                this.CreateGainsDeviceSection();
                this.CreateResponsesDeviceSection();
                this.CreateResponsesDomainSection();
                this.CreateResponseUIProgramSection();
                this.CreateAcceptanceManagerSection();
                this.CreateOutputDisplayResponsesSection();
                this.CreateTargetsDisplaySection();
                this.CreateMPODisplaySection();
                this.CreateAudiogramAndTargetsDisplaySection();
                this.CreateREMRelatedCurves();
                this.CreateRECDREUGSections();
            }
        }

        /// <summary>
        /// Runs only after Initialize. It clears the initialized flag at the end, so a later
        /// Initialize call builds the sections again.
        /// </summary>
        public override void Dispose()
        {
            if (this.IsInitialized)
            {
                // DisposeList receives every section, including the ones that no property refers
                // to, such as the responses and output sections.
                this.DisposeList(this.CurveSectionData);

                this.Targets = null;
                this.InitialGains = null;
                this.GainsToDevice = null;
                this.ResponsesDevice = null;
                this.ResponsesDomain = null;
                this.AcceptanceManagerSection = null;
                this.TargetsDisplay = null;

                base.Dispose();
                this.IsInitialized = false;
            }
        }

        /// <summary>
        /// Returns one flag per section, in CurveSectionData order. Before Initialize, or after all
        /// sections are removed, the result is an empty list.
        /// </summary>
        public IList<bool> GetIsExpandedStates()
        {
            var retVal = new List<bool>();
            foreach (var item in this.CurveSectionData)
            {
                retVal.Add(item.IsExpanded);
            }

            return retVal;
        }

        /// <summary>
        /// The flags are applied by position only when the counts match; otherwise the call does
        /// nothing. For example, 13 saved flags against 12 sections, because the acceptance section
        /// was skipped, restores nothing. isExpandedList must not be null, because its Count is
        /// read whenever CurveSectionData exists.
        /// </summary>
        public void SetIsExpandedStates(IList<bool> isExpandedList)
        {
            if (this.CurveSectionData != null && this.CurveSectionData.Count == isExpandedList.Count)
            {
                for (int i = 0; i < this.CurveSectionData.Count; i++)
                {
                    var item = this.CurveSectionData[i];
                    item.IsExpanded = isExpandedList[i];
                }
            }
        }
        #endregion Public and Internal Members

        #region Private Members
        /// <summary>
        /// The headline curves are the raw fitting-rule targets. The items list the intermediate
        /// result after each step toward initial gains. The stimulus type in the title reads
        /// PureTone or Speech, depending on GetStimulusType.
        /// </summary>
        private void CreateTargetsSection()
        {
            var stimulusType = this.GetStimulusType();
            this.Targets = new CurveCollectionSectionViewModel($"Targets From Fitting Rule (InsertionGain/{stimulusType})", this._CurrentProgram.TRVProperties[TRV_CurveType.TargetsFromFittingRule], "Steps To [Initial Gains]");
            
            var item = new CurveCollectionItemViewModel($"Targets From Fitting Rule (InsertionGain/{stimulusType})", _CurrentProgram.TRVProperties[TRV_CurveType.TargetsFromFittingRule]);
            this.Targets.CurveCollectionData.Add(item);

            // Items given two collections pair the curve after the step with the offset curves
            // that the step applied.
            item = new CurveCollectionItemViewModel("Apply 3rd party CORFIG offsets", _CurrentProgram.TRVProperties[TRV_CurveType.Add3rdPartyCorfigOffsets], _CurrentProgram.TRVProperties[TRV_CurveType.ThirdPartyCorfigOffsets]);
            this.Targets.CurveCollectionData.Add(item);

            item = new CurveCollectionItemViewModel("Apply speech conversion offsets", _CurrentProgram.TRVProperties[TRV_CurveType.AddSpeechConversionOffsets], _CurrentProgram.TRVProperties[TRV_CurveType.SpeechConversionOffsets]);
            this.Targets.CurveCollectionData.Add(item);

            item = new CurveCollectionItemViewModel("Add Environment Offsets", _CurrentProgram.TRVProperties[TRV_CurveType.AddEnvironmentOffsets], _CurrentProgram.TRVProperties[TRV_CurveType.EnvironmentOffsets]);
            this.Targets.CurveCollectionData.Add(item);

            item = new CurveCollectionItemViewModel("Add Product Target Offsets (rare)", _CurrentProgram.TRVProperties[TRV_CurveType.AddProductTargetOffsets]);
            this.Targets.CurveCollectionData.Add(item);

            item = new CurveCollectionItemViewModel("Convert to integers", _CurrentProgram.TRVProperties[TRV_CurveType.ConvertToIntegers]);
            this.Targets.CurveCollectionData.Add(item);

            item = new CurveCollectionItemViewModel("Check All Values (Min Value)", _CurrentProgram.TRVProperties[TRV_CurveType.CheckAllValuesMinValue]);
            this.Targets.CurveCollectionData.Add(item);

            item = new CurveCollectionItemViewModel("Check All Values (MPO)", _CurrentProgram.TRVProperties[TRV_CurveType.CheckAllValuesMPO]);
            this.Targets.CurveCollectionData.Add(item);

            item = new CurveCollectionItemViewModel("Check Initial Gain to not cross Max Curve", _CurrentProgram.TRVProperties[TRV_CurveType.CheckAllValuesMPO]);
            this.Targets.CurveCollectionData.Add(item);

            item = new CurveCollectionItemViewModel("Enforce Compression Ratio Maximums", _CurrentProgram.TRVProperties[TRV_CurveType.EnforceCompressionRatioMaximums]);
            this.Targets.CurveCollectionData.Add(item);

            // This is the first Create call in Initialize, so this section sits at index 0 of
            // CurveSectionData.
            this.CurveSectionData.Add(this.Targets);
        }

        /// <summary>
        /// Shows the steps that take program gains through limits, clamping, linearisation and
        /// first-fit offsets to the gains sent to the device.
        /// </summary>
        private void CreateInitialGainsSection()
        {
            this.InitialGains = new CurveCollectionSectionViewModel("Initial Gains", this._CurrentProgram.TRVProperties[TRV_CurveType.InitialGains], "Steps to [Gains Sent To Device]");

            var item = new CurveCollectionItemViewModel("Program gains", _CurrentProgram.TRVProperties[TRV_CurveType.ProgramGains]);
            this.InitialGains.CurveCollectionData.Add(item);

            item = new CurveCollectionItemViewModel("Apply min max limits", _CurrentProgram.TRVProperties[TRV_CurveType.ApplyMinMaxLimits]);
            this.InitialGains.CurveCollectionData.Add(item);

            item = new CurveCollectionItemViewModel("Apply DFS gain clamping", _CurrentProgram.TRVProperties[TRV_CurveType.ApplyDfsGainClamping]);
            this.InitialGains.CurveCollectionData.Add(item);

            item = new CurveCollectionItemViewModel("Make Curves as curve linear", _CurrentProgram.TRVProperties[TRV_CurveType.MakeCurvesAsCurveLinear]);
            this.InitialGains.CurveCollectionData.Add(item);

            item = new CurveCollectionItemViewModel("Add first fit offsets", _CurrentProgram.TRVProperties[TRV_CurveType.AddFirstFitOffsets], _CurrentProgram.TRVProperties[TRV_CurveType.FirstFitOffsets]);
            this.InitialGains.CurveCollectionData.Add(item);

            this.CurveSectionData.Add(this.InitialGains);
        }


        /// <summary>
        /// Appends two sections. The sent-to-device section has no items, and the
        /// accepted-by-device section lists the accepted gains and the resulting responses.
        /// </summary>
        private void CreateGainsDeviceSection()
        {
            this.GainsToDevice = new CurveCollectionSectionViewModel("Gains (SentToDevice)", _CurrentProgram.TRVProperties[TRV_CurveType.GainsSentToDevice]);
            this.CurveSectionData.Add(this.GainsToDevice);

            this.GainsFromDevice = new CurveCollectionSectionViewModel("Gains (AcceptedByDevice)", _CurrentProgram.TRVProperties[TRV_CurveType.GainsAcceptedByDevice], "Steps to Responses(From Device)");
            this.CurveSectionData.Add(this.GainsFromDevice);

            var item = new CurveCollectionItemViewModel("Gains (AcceptedByDevice)", _CurrentProgram.TRVProperties[TRV_CurveType.GainsAcceptedByDevice]);
            this.GainsFromDevice.CurveCollectionData.Add(item);

            // Pairs the device responses with the UI program's responses, so both can be compared
            // in one item.
            item = new CurveCollectionItemViewModel("Updated Responses (AcceptedGains - Responses) includes smoothing and features active in Ratatosk", _CurrentProgram.TRVProperties[TRV_CurveType.ResponsesDevice], _CurrentProgram.TRVProperties[TRV_CurveType.ResponsesUIProgram]);
            this.GainsFromDevice.CurveCollectionData.Add(item);
        }

        private void CreateResponsesDeviceSection()
        {
            // The items list the steps from raw device responses to domain responses. The
            // first-fit offsets removed here are the same TRVProperties entry that the
            // initial-gains section shows being added.
            this.ResponsesDevice = new CurveCollectionSectionViewModel("Responses (From Device)", _CurrentProgram.TRVProperties[TRV_CurveType.ResponsesDevice], "Steps to Responses(Domain)");

            var item = new CurveCollectionItemViewModel("Responses (From Device)", _CurrentProgram.TRVProperties[TRV_CurveType.ResponsesDevice]);
            this.ResponsesDevice.CurveCollectionData.Add(item);

            item = new CurveCollectionItemViewModel("Remove first fit offsets", _CurrentProgram.TRVProperties[TRV_CurveType.RemoveFirstFitOffsetFromResponses], _CurrentProgram.TRVProperties[TRV_CurveType.FirstFitOffsets]);
            this.ResponsesDevice.CurveCollectionData.Add(item);

            item = new CurveCollectionItemViewModel("Remove excess frequencies", _CurrentProgram.TRVProperties[TRV_CurveType.RemoveExcessFrequencies]);
            this.ResponsesDevice.CurveCollectionData.Add(item);

            item = new CurveCollectionItemViewModel("Apply max gain limit", _CurrentProgram.TRVProperties[TRV_CurveType.ApplyMaxGainLimitsResponses]);
            this.ResponsesDevice.CurveCollectionData.Add(item);

            item = new CurveCollectionItemViewModel("Convert to integers", _CurrentProgram.TRVProperties[TRV_CurveType.ConvertToIntegersResponses]);
            this.ResponsesDevice.CurveCollectionData.Add(item);

            item = new CurveCollectionItemViewModel("Apply min limits (if insertion gain)", _CurrentProgram.TRVProperties[TRV_CurveType.ApplyMinLimitInsertionGainReponses]);
            this.ResponsesDevice.CurveCollectionData.Add(item);

            this.CurveSectionData.Add(this.ResponsesDevice);
        }

        private void CreateResponsesDomainSection()
        {
            // The revert items reuse the third-party and speech-conversion offset entries that the
            // targets section applies, so both directions show the same offset curves.
            this.ResponsesDomain = new CurveCollectionSectionViewModel("Responses (Domain)", _CurrentProgram.TRVProperties[TRV_CurveType.ResponsesDomain], "Steps to DisplayReponses");

            var item = new CurveCollectionItemViewModel("Responses (Domain)", _CurrentProgram.TRVProperties[TRV_CurveType.ResponsesDomain]);
            this.ResponsesDomain.CurveCollectionData.Add(item);

            item = new CurveCollectionItemViewModel("Apply coupler offsets", _CurrentProgram.TRVProperties[TRV_CurveType.ApplyCouplerOffsets], _CurrentProgram.TRVProperties[TRV_CurveType.CouplerOffsets]);
            this.ResponsesDomain.CurveCollectionData.Add(item);

            item = new CurveCollectionItemViewModel("Apply speech weighted noise offsets", _CurrentProgram.TRVProperties[TRV_CurveType.ApplySpeechWeightedNoiseOffsets], _CurrentProgram.TRVProperties[TRV_CurveType.SpeechWeightedNoiseOffsets]);
            this.ResponsesDomain.CurveCollectionData.Add(item);

            item = new CurveCollectionItemViewModel("Revert 3rd Party CORFIG offsets", _CurrentProgram.TRVProperties[TRV_CurveType.Remove3rdPartyCorfigOffsets], _CurrentProgram.TRVProperties[TRV_CurveType.ThirdPartyCorfigOffsets]);
            this.ResponsesDomain.CurveCollectionData.Add(item);

            item = new CurveCollectionItemViewModel("Revert speech conversion offsets", _CurrentProgram.TRVProperties[TRV_CurveType.RemoveSpeechConversionOffsets], _CurrentProgram.TRVProperties[TRV_CurveType.SpeechConversionOffsets]);
            this.ResponsesDomain.CurveCollectionData.Add(item);

            item = new CurveCollectionItemViewModel("Apply product target offsets (rare)", _CurrentProgram.TRVProperties[TRV_CurveType.ApplyProductTargetOffsets]);
            this.ResponsesDomain.CurveCollectionData.Add(item);

            item = new CurveCollectionItemViewModel("Apply vent correction", _CurrentProgram.TRVProperties[TRV_CurveType.ApplyVentCorrections], _CurrentProgram.TRVProperties[TRV_CurveType.VentCorrectionsOffsets]);
            this.ResponsesDomain.CurveCollectionData.Add(item);

            item = new CurveCollectionItemViewModel("Apply max gain limit", _CurrentProgram.TRVProperties[TRV_CurveType.ApplyMaxGainLimits]);
            this.ResponsesDomain.CurveCollectionData.Add(item);

            item = new CurveCollectionItemViewModel("Convert to integers", _CurrentProgram.TRVProperties[TRV_CurveType.ConvertToIntegersDisplayResponses]);
            this.ResponsesDomain.CurveCollectionData.Add(item);

            item = new CurveCollectionItemViewModel("Apply min limit (if insertion gain)", _CurrentProgram.TRVProperties[TRV_CurveType.ApplyMinLimitInsertionGainDisplayResponses]);
            this.ResponsesDomain.CurveCollectionData.Add(item);

            item = new CurveCollectionItemViewModel("Make curves as curve linear", _CurrentProgram.TRVProperties[TRV_CurveType.MakeCurvesAsCurveLinearReponses]);
            this.ResponsesDomain.CurveCollectionData.Add(item);

            this.CurveSectionData.Add(this.ResponsesDomain);
        }

        /// <summary>
        /// This section has no items and no property refers to it; it can be reached only through
        /// CurveSectionData.
        /// </summary>
        private void CreateResponseUIProgramSection()
        {
            var item = new CurveCollectionSectionViewModel("DisplayResponses SHOWN ON FITTING PAGE", _CurrentProgram.Responses);
            this.CurveSectionData.Add(item);
        }

        private void CreateAcceptanceManagerSection()
        {
            var satisfyCurrentGains = _CurrentProgram.TRVProperties[TRV_CurveType.SatisfyCurrentGains];
            // When no satisfy-current-gains curves exist, no section is added, and every later
            // section moves up one index.
            if (satisfyCurrentGains.Count > 0)
            {
                this.AcceptanceManagerSection = new CurveCollectionSectionViewModel("Satisfy Current Responses SHOWN ON FITTING PAGE", satisfyCurrentGains, "More...");
                var item = new CurveCollectionItemViewModel("Satisfy Current Gains", _CurrentProgram.TRVProperties[TRV_CurveType.SatisfyCurrentResponses]);
                this.AcceptanceManagerSection.CurveCollectionData.Add(item);
                this.CurveSectionData.Add(this.AcceptanceManagerSection);
            }
        }

        /// <summary>
        /// Shows the program's ResponsesdbSPL curves directly, with no step items; like the
        /// responses section, no property refers to it.
        /// </summary>
        private void CreateOutputDisplayResponsesSection()
        {
            var item = new CurveCollectionSectionViewModel("Output DisplayResponses SHOWN ON FITTING PAGE", _CurrentProgram.ResponsesdbSPL);
            this.CurveSectionData.Add(item);
        }


        /// <summary>
        /// Repeats the fitting-rule targets and the same coupler and speech-weighted offsets used
        /// in the responses-domain section, to trace how displayed targets are derived.
        /// </summary>
        private void CreateTargetsDisplaySection()
        {
            var stimulusType = this.GetStimulusType();
            this.TargetsDisplay = new CurveCollectionSectionViewModel("DisplayTargets SHOWN ON FITTING PAGE", _CurrentProgram.DisplayTargets, "Steps FROM Targets (Fitting Rule) To DisplayTargets");

            var item = new CurveCollectionItemViewModel($"Targets From Fitting Rule (InsertionGain/{stimulusType})", _CurrentProgram.TRVProperties[TRV_CurveType.TargetsFromFittingRule]);
            this.TargetsDisplay.CurveCollectionData.Add(item);

            item = new CurveCollectionItemViewModel("Apply coupler offsets", _CurrentProgram.TRVProperties[TRV_CurveType.ApplyCouplerOffsets], _CurrentProgram.TRVProperties[TRV_CurveType.CouplerOffsets]);
            this.TargetsDisplay.CurveCollectionData.Add(item);

            item = new CurveCollectionItemViewModel("Apply speech weighted offsets", _CurrentProgram.TRVProperties[TRV_CurveType.ApplySpeechWeightedNoiseOffsets], _CurrentProgram.TRVProperties[TRV_CurveType.SpeechWeightedNoiseOffsets]);
            this.TargetsDisplay.CurveCollectionData.Add(item);

            this.CurveSectionData.Add(this.TargetsDisplay);
        }

        private void CreateMPODisplaySection()
        {
            var mpoTargets = _CurrentProgram.TRVProperties[TRV_CurveType.MPOFromFittingRule];
            // ConvertToIntegers is called on the collection taken from TRVProperties. The same
            // object then serves as the section's headline curves and as the closing "Convert to
            // integers" item.
            mpoTargets.ConvertToIntegers();
            this.MPODisplay = new CurveCollectionSectionViewModel("DisplayMPO SHOWN ON FITTING PAGE", mpoTargets, "Steps FROM MPO (Fitting Rule) To DisplayMPO");

            // This item shows the TRV MPO entry, while the headline above uses the
            // MPOFromFittingRule entry.
            var item = new CurveCollectionItemViewModel("MPO From Fitting Rule", _CurrentProgram.TRVProperties[TRV_CurveType.MPO]);
            this.MPODisplay.CurveCollectionData.Add(item);

            item = new CurveCollectionItemViewModel("Apply 3rd party CORFIG MPO offsets", _CurrentProgram.TRVProperties[TRV_CurveType.Add3rdPartyCorfigMPOOffsets], _CurrentProgram.TRVProperties[TRV_CurveType.ThirdPartyCorfigMPOOffsets]);
            this.MPODisplay.CurveCollectionData.Add(item);

            item = new CurveCollectionItemViewModel("Initial MPO", _CurrentProgram.TRVProperties[TRV_CurveType.InitialMPO]);
            this.MPODisplay.CurveCollectionData.Add(item);

            item = new CurveCollectionItemViewModel("MPO sent to device", _CurrentProgram.TRVProperties[TRV_CurveType.MPOSentToDevice]);
            this.MPODisplay.CurveCollectionData.Add(item);

            item = new CurveCollectionItemViewModel("MPO accepted by device", _CurrentProgram.TRVProperties[TRV_CurveType.MPOAcceptedByDevice]);
            this.MPODisplay.CurveCollectionData.Add(item);

            item = new CurveCollectionItemViewModel("MPO", _CurrentProgram.TRVProperties[TRV_CurveType.DisplayMPO]);
            this.MPODisplay.CurveCollectionData.Add(item);

            item = new CurveCollectionItemViewModel("Revert 3rd party CORFIG MPO offsets", _CurrentProgram.TRVProperties[TRV_CurveType.Remove3rdPartyCorfigMPOOffsets], _CurrentProgram.TRVProperties[TRV_CurveType.ThirdPartyCorfigMPOOffsets]);
            this.MPODisplay.CurveCollectionData.Add(item);

            item = new CurveCollectionItemViewModel("Apply coupler MPO offsets", _CurrentProgram.TRVProperties[TRV_CurveType.AddCouplerMPOOffset], _CurrentProgram.TRVProperties[TRV_CurveType.CouplerMPOOffsets]);
            this.MPODisplay.CurveCollectionData.Add(item);

            item = new CurveCollectionItemViewModel("Convert to integers", mpoTargets);
            this.MPODisplay.CurveCollectionData.Add(item);

            this.CurveSectionData.Add(this.MPODisplay);
        }

        private void CreateAudiogramAndTargetsDisplaySection()
        {
            // Without a fitting rule there are no targets to show, so no section is added and the
            // property stays null.
            if (this._CurrentProgram.FittingRule == null)
            {
                return;
            }

            var stimulusType = GetStimulusType();

            // The headline curves are the ear's air-conduction audiogram, which is an empty
            // collection when the audiogram has no points.
            this.AudiogramAndTargetsDisplay = new CurveCollectionSectionViewModel("Audiogram (AC) and Targets", this.GetAudiogramAsCurveCollection(), "Targets from Audiogram generated By Fitting Rule");

            CurveCompressionMode mode = _CurrentProgram.CurrentCompressionMode;
            // Targets are requested for the program's current compression mode, so the item
            // follows whatever mode is active when Initialize runs.
            var curTargets = _CurrentProgram.FittingRule.GetTargets(mode);

            var item = new CurveCollectionItemViewModel($"Current Targets (InsertionGain/{stimulusType})", curTargets);
            this.AudiogramAndTargetsDisplay.CurveCollectionData.Add(item);

            item = new CurveCollectionItemViewModel($"PureToneTargets (InsertionGain/PureTone)", this._CurrentProgram.FittingRule.PureToneTargets);
            this.AudiogramAndTargetsDisplay.CurveCollectionData.Add(item);

            // A speech-target item is added only when the rule supports speech targets, so this
            // section has two or three items.
            if (_CurrentProgram.FittingRule.CanFittingRuleSupportSpeechTargets)
            {
                item = new CurveCollectionItemViewModel($"SpeechTargets (InsertionGain/Speech)", this._CurrentProgram.FittingRule.SpeechTargets);
                this.AudiogramAndTargetsDisplay.CurveCollectionData.Add(item);
            }

            // The fitting rules give no 2cc coupler targets.
            this.CurveSectionData.Add(this.AudiogramAndTargetsDisplay);
        }


        private void CreateREMRelatedCurves()
        {
            // Skips the whole REM section when there is no fitting rule, since the aided-gain
            // targets below come from it.
            if (this._CurrentProgram.FittingRule == null)
            {
                return;
            }

            this.AutoREMCurvesSection = new CurveCollectionSectionViewModel("AutoREM Curves", null, "AutoREM related curves, Noah and AutoREM required");

            CurveCollection curves;
            // _Parent and SessionPropertiesAPI need no null check here, since the constructor
            // would already have thrown without them.
            var activeProduct = this._Parent.SessionPropertiesAPI.GetActiveProduct(this.EarSide);
            // The before and after gains, the REM offsets and the measured and estimated curves
            // appear only when the active product carries REM offsets.
            if (activeProduct != null && activeProduct.RemOffsets != null)
            {
                this.AutoREMCurvesSection.CurveCollectionData.Add(new CurveCollectionItemViewModel("Initial Gains - before REM", _CurrentProgram.InitialGains));
                this.AutoREMCurvesSection.CurveCollectionData.Add(new CurveCollectionItemViewModel("Rem Offsets - Curves that applied on top of initial gains after AutoREM operation", activeProduct.RemOffsets));
                this.AutoREMCurvesSection.CurveCollectionData.Add(new CurveCollectionItemViewModel("Gains after REM Offsets Applied", _CurrentProgram.Gains));
                var measuredEstimated = this._Parent.SessionPropertiesAPI.GetRealEarMeasurementData(this.EarSide);
                if (measuredEstimated != null)
                {
                    // Each single measured or estimated curve is wrapped in its own
                    // CurveCollection, because the item constructor takes collections.
                    curves = new CurveCollection();
                    curves.Add(measuredEstimated.Measured);
                    this.AutoREMCurvesSection.CurveCollectionData.Add(new CurveCollectionItemViewModel("Measured Unaided gains in Session", curves));

                    curves = new CurveCollection();
                    curves.Add(measuredEstimated.Estimated);
                    this.AutoREMCurvesSection.CurveCollectionData.Add(new CurveCollectionItemViewModel("Estimated Unaided gains in Session", curves));
                }
            }

            // The unaided targets, measurement offsets and aided targets are added whether or not
            // REM offsets exist.
            curves = this._Parent.RemHandlerAPI.GetRemTargets(this.EarSide);
            this.AutoREMCurvesSection.CurveCollectionData.Add(new CurveCollectionItemViewModel("Unaided Gain Targets", curves));

            this.AutoREMCurvesSection.CurveCollectionData.Add(new CurveCollectionItemViewModel("REAG Measurement Offsets", GetCurveFormatForOffsets()));

            this.AutoREMCurvesSection.CurveCollectionData.Add(new CurveCollectionItemViewModel("Aided Gains Targets.", _CurrentProgram.FittingRule.AidedGainCurves));

            this.CurveSectionData.Add(this.AutoREMCurvesSection);
        }

        private void CreateRECDREUGSections()
        {
            // The section starts with null headline curves and is filled only with items.
            this.RECDREUGCurvesSection = new CurveCollectionSectionViewModel("RECD/REUG Section", null, "RECD/REUG predicted and measured curves");

            if (this._Parent.FittingRuleHandler != null)
            {
                RealEarMeasurementData recdMeasuredEstimated = this._Parent.FittingRuleHandler
                    ?.GetRealEarMeasurementData(RemDataType.RECD, this.EarSide);

                // When the handler has no target rule, or the rule's name is null, the labels fall
                // back to "session", giving for example "Measured RECD (session)".
                string name = this._Parent.FittingRuleHandler.TargetRule?.Name ?? "session";
                // Measured and predicted RECD items are added as a pair, only when the handler
                // returns data for this ear.
                if (recdMeasuredEstimated != null)
                {
                    CurveCollection measured = new CurveCollection();
                    measured.Add(recdMeasuredEstimated.Measured);
                    RECDREUGCurvesSection.CurveCollectionData.Add(new CurveCollectionItemViewModel($"Measured RECD ({name})", measured));

                    CurveCollection estimated = new CurveCollection();
                    estimated.Add(recdMeasuredEstimated.Estimated);
                    RECDREUGCurvesSection.CurveCollectionData.Add(new CurveCollectionItemViewModel($"Predicted RECD ({name})", estimated));
                }

                RealEarMeasurementData reugMeasuredEstimated = this._Parent.FittingRuleHandler
                    ?.GetRealEarMeasurementData(RemDataType.REUG, this.EarSide);

                // REUG follows the same pattern as RECD, so the section holds zero, two or four
                // items.
                if (reugMeasuredEstimated != null)
                {
                    CurveCollection measured = new CurveCollection();
                    measured.Add(reugMeasuredEstimated.Measured);
                    RECDREUGCurvesSection.CurveCollectionData.Add(new CurveCollectionItemViewModel($"Measured REUG ({name})", measured));

                    CurveCollection estimated = new CurveCollection();
                    estimated.Add(reugMeasuredEstimated.Estimated);
                    RECDREUGCurvesSection.CurveCollectionData.Add(new CurveCollectionItemViewModel($"Predicted REUG ({name})", estimated));
                }

                this.CurveSectionData.Add(this.RECDREUGCurvesSection);
            }
        }
        
        /// <summary>
        /// Defaults to PureTone and switches to Speech only when the fitting rule reports
        /// UsesSpeechTargets as true; a null program or rule gives PureTone.
        /// </summary>
        private StimulusTypes GetStimulusType()
        {
            StimulusTypes stimulusType = StimulusTypes.PureTone;
            if (this._CurrentProgram?.FittingRule?.UsesSpeechTargets == true)
            {
                stimulusType = StimulusTypes.Speech;
            }

            return stimulusType;
        }


        /// <summary>
        /// Returns an empty collection, or a collection with one curve holding the air-conduction
        /// points sorted by frequency. The right audiogram is used for EarSide.Right, and the left
        /// audiogram for any other side.
        /// </summary>
        private CurveCollection GetAudiogramAsCurveCollection()
        {
            CurveCollection audiogramCurveCollection = new CurveCollection();

            var audiogram = this.EarSide == EarSide.Right
                ? this._Parent?.SessionPropertiesAPI?.RightAudiogram
                : this._Parent?.SessionPropertiesAPI?.LeftAudiogram;

            if (audiogram?.AirConduction?.CurvePoints?.Any() == true)
            {
                // The sorting below runs on a new AudiogramCurve filled by CopyValues, not on the
                // curve object held by the session properties.
                IAudiogramCurve audiogramAirConductionCurve = new AudiogramCurve(AudiogramCurveType.AirConduction);
                audiogramAirConductionCurve.CopyValues(audiogram.AirConduction);

                // resortList fixes the target order up front, so each Move below can place one
                // point in its final position.
                List<IPoint> resortList = audiogramAirConductionCurve.CurvePoints.OrderBy(p => p.Frequency).ToList();

                int resortListCount = resortList.Count();
                for (int i = 0; i < resortListCount; i++)
                {
                    // For each position i, the i-th lowest frequency point is moved to index i.
                    // For frequencies 1000, 250, 500: i=0 moves 250 from index 1 to 0, giving 250,
                    // 1000, 500; i=1 moves 500 from index 2 to 1, giving 250, 500, 1000; i=2
                    // changes nothing.
                    audiogramAirConductionCurve.CurvePoints.Move(audiogramAirConductionCurve.CurvePoints.IndexOf(resortList[i]), i);
                }

                // The sorted points are rebuilt as DomainPoints in a DomainCurve with default type
                // and input level, which is the curve kind the section takes.
                DomainCurve audiogramSorted = new DomainCurve(default(CurveType), default(InputLevel));
                foreach (var point in audiogramAirConductionCurve.CurvePoints)
                {
                    audiogramSorted.CurvePoints.Add(new DomainPoint(point.Frequency, point.Intensity));
                }

                audiogramCurveCollection.Add(audiogramSorted);
            }

            return audiogramCurveCollection;
        }

        /// <summary>
        /// Pairs each extended target frequency with the REAG offset at the same index, so
        /// REAGMeasurementOffsets must have at least as many entries as TargetFrequenciesExtended,
        /// or the indexer throws.
        /// </summary>
        private CurveCollection GetCurveFormatForOffsets()
        {
            var curveReagOffsets = new DomainCurve(default(CurveType));
            int i = 0;
            foreach (var frequency in FittingRuleConstants.TargetFrequenciesExtended)
            {
                curveReagOffsets.CurvePoints.Add(new DomainPoint(frequency, FittingRuleConstants.REAGMeasurementOffsets[i++]));
            }

            return new CurveCollection(curveReagOffsets);
        }

        #endregion Private Members
    }
}
