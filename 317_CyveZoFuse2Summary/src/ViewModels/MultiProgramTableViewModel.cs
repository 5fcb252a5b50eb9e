using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Prism.Events;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.Summary.Events;
using CyveZo.Fuse2.Summary.Models;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging;
using CyveZo.XPlatform.Logging.Interfaces;


namespace CyveZo.Fuse2.Summary.ViewModels
{
    /// <summary>
    /// Base for report tables showing one feature's values across up to four programs (A to D) of
    /// one ear. Subclasses pick the feature and decide which programs support it.
    /// </summary>
    public abstract class MultiProgramTableViewModel : TableSectionViewModel
    {
        private IEventAggregator _EventAggregator;
        private SubscriptionToken _PreviewSectionToken;

        private IFittingAPIProgramsHandler _Programs;
        private IFittingAPIFeaturesHandler _FeaturesHandler;

        private string[] _ProgramNumberStringIDs;
        private string _FeatureID;

        protected EarSide Side { get; set; }

        protected IFittingAPIFeaturesHandler Features { get { return _FeaturesHandler; } }
        protected IFittingAPIProgramsHandler Programs { get { return _Programs; } }
        protected string[] ProgramNumberStringIDs { get { return _ProgramNumberStringIDs; } }

        protected string FeatureID { get { return _FeatureID; } set { _FeatureID = value; } }

        protected MultiProgramTableViewModel(
            IStringServiceManager stringService,
            ICyveZoDialogService cyvezoDialogService,
            SummaryReportType sectionReportType,
            EarSide earSide,
            IFittingAPIProgramsHandler programs,
            IFittingAPIFeaturesHandler featuresHandler,
            IEventAggregator eventAggregator)
            : base(stringService, cyvezoDialogService, sectionReportType, earSide)
        {
            _EventAggregator = eventAggregator;
            _Programs = programs;
            _FeaturesHandler = featuresHandler;
            this.Side = earSide;
        }

        public override void Initialize()
        {
            base.Initialize();
            // Subscribe to the event to preview the section
            _PreviewSectionToken = _EventAggregator.GetEvent<CombinedReportSectionEvent>()?.
                Subscribe(
                    async p =>
                    {
                        await OnPreviewSection(p);
                    },
                    delegate (CombinedReportSectionEventData x)
                    {
                        return x.ActionType == CombinedReportActionType.PreviewSection;
                    });
        }
        /// <summary>
        /// Handles refreshing the data and repopulating table.
        /// </summary>
        private async Task OnPreviewSection(CombinedReportSectionEventData data)
        {
            if (data != null)
            {
                // Rows are rebuilt only when the table already exists. A preview that arrives
                // before the table is built is ignored.
                if (TableViewModel?.TableRows != null)
                {
                    TableViewModel.TableRows.Clear();
                    await GenerateTableRows();
                }
            }
        }
        public override async Task InitializeAsync()
        {
            await base.InitializeAsync();
            // Order matters here. FeatureID and the program string IDs must be set before rows are
            // generated, because both are read while building the header and the values.
            SetFeatureID();
            GenerateProgramNumberStringIDs();
            await GenerateTableRows();
        }

        protected abstract void SetFeatureID();

        protected abstract Task<bool> DoesProgramSupportFeatures(int programNumber);

        private void GenerateProgramNumberStringIDs()
        {
            // Index i holds the column label string ID for program i. Four entries match the
            // four-program cap used when building rows, so the index never runs past the array.
            _ProgramNumberStringIDs = new[] {
                    "8257",
                    "8258",
                    "8259",
                    "8260"
                };
        }

        protected override async Task GenerateTableRows()
        {
            // Rows are cleared first so repeated previews never stack duplicate rows. If the slots
            // come back null, the table stays empty.
            TableViewModel.TableRows.Clear();
            var uiProgramSlots = await Programs?.GetProgramSlots(EarSide); // get program index (id)
            if (uiProgramSlots != null)
            {
                await GenerateTableHeaderRow(uiProgramSlots);
                await GenerateTableValueRows(uiProgramSlots);
            }
        }

        public virtual async Task GenerateTableHeaderRow(List<IUIProgramSlot> uiProgramSlots)
        {
            var tableColumnHeaders = new TableRowViewModel
            {
                RowHeader = new ObjectName(),
                Values = new List<object>() 
            };
            // The count is capped at four, so a fifth slot or beyond is never shown. With two
            // slots, only programs 0 and 1 are checked.
            var maxPrograms = Math.Min(uiProgramSlots.Count, 4);
            for (var programNumber = 0; programNumber < maxPrograms; programNumber++) // up to Program D
            {
                if (uiProgramSlots[programNumber].HasProgramOnSlot && uiProgramSlots[programNumber].EnvironmentId > 0 && await DoesProgramSupportFeatures(programNumber)) // ignore programs that are empty
                {
                    var feature = uiProgramSlots[programNumber].UIProgram.Features.Where(featureI => featureI.FeatureID == FeatureID).FirstOrDefault();
                    if (feature != null)
                    {
                        
                        // Add non Null/ValueType Program STRING ID.
                        var intValues = feature.FeatureValue as int[];
                        // A column header is added only when the feature value is an int array.
                        // Header columns then line up with the programs that
                        // GenerateTableRowValues fills.
                        if (intValues != null)
                        {
                            tableColumnHeaders.Values.Add(GetString(ProgramNumberStringIDs[programNumber]));  // Doing it like this because Environment names may be too long to fit in a column header
                        }
                    }

                }
            }
            // The header row is added only if at least one program has a column, so an ear with no
            // matching programs gets no empty header.
            if(tableColumnHeaders != null && tableColumnHeaders.Values != null && tableColumnHeaders.Values.Count > 0)
            {
                TableViewModel.TableRows.Add(tableColumnHeaders);
            }


        }

        private async Task GenerateTableValueRows(List<IUIProgramSlot> uiProgramSlots)
        {
            // Row headers must exist before values are added, because value filling writes into
            // rows that are already present.
            await GenerateTableRowHeaders(uiProgramSlots);
            await GenerateTableRowValues(uiProgramSlots);
        }
        private async Task GenerateTableRowHeaders(List<IUIProgramSlot> uiProgramSlots) // Use first program as table headers
        {
            // The value labels come from the first slot with a program, a positive EnvironmentId
            // and this feature. All programs are assumed to share the same value list.
            var uiProgramForHeaders = uiProgramSlots?.Where(uiProgramSlotI => uiProgramSlotI.HasProgramOnSlot && uiProgramSlotI.EnvironmentId > 0 && uiProgramSlotI.UIProgram != null && uiProgramSlotI.UIProgram.Features != null 
                                                                              && uiProgramSlotI.UIProgram.Features.Exists(featureI => featureI.FeatureID == FeatureID))?.Select(uiProgramSlotI => uiProgramSlotI.UIProgram)?.FirstOrDefault(); // Used the first program to populate the initial table variables
            if (uiProgramForHeaders != null)
            {
                var feature = uiProgramForHeaders.Features?.Where(featureI => featureI.FeatureID == FeatureID).Cast<Feature>()?.FirstOrDefault();
                // The support check needs the slot's position in the list, not its ProgramIndex,
                // so the position is looked up by matching ProgramIndex.
                var selectedProgramIndex = uiProgramSlots.IndexOf(uiProgramSlots.FirstOrDefault(p => p.ProgramIndex == uiProgramForHeaders.ProgramIndex));
                if (feature != null && await DoesProgramSupportFeatures(selectedProgramIndex)) // use first program to populate the initial table variables
                {
                    // Something different needs to happen for Volume and PNR because
                    // the Features Table has duplicate FeatureIDs. We need the value 
                    // that calculates like it does on the Fitting screen--always pull 
                    // from Left side
                    if (feature.FeatureID == "EVFT.PNR.GainDepths" ||
                        feature.FeatureID == "EVFT.Volume.GainDepths")
                    {
                        // Volume will pull the first classifier in the array--
                        // no matter what ASL is set to because there 
                        // is no selected ASL
                        // PNR will pull the first classifier in the array--
                        // this should be the "PNR" classifier
                        feature = _FeaturesHandler.GetProgramClassifiersFromSide(
                            Side,
                            feature.FeatureID,
                            uiProgramForHeaders.ProgramIndex);
                    }

                    if (feature != null)
                    {
                        foreach (var featureValue in feature.FeatureValues)
                        {
                            TableRowViewModel tableColumnValue = new TableRowViewModel
                            {
                                RowHeader = GetString(featureValue.FeatureValueStringId),
                                Values = new List<object>()
                            };
                            TableViewModel.TableRows.Add(tableColumnValue);
                        }

                    }
                }
            }
        }

        protected virtual async Task GenerateTableRowValues(List<IUIProgramSlot> uiProgramSlots)
        {
            var maxPrograms = Math.Min(uiProgramSlots.Count, 4);
            for (var programNumber = 0; programNumber < maxPrograms; programNumber++) // up to Program D
            {
                if (uiProgramSlots[programNumber].HasProgramOnSlot && uiProgramSlots[programNumber].EnvironmentId > 0) // ignore programs that are empty
                {
                    var feature = uiProgramSlots[programNumber].UIProgram.Features.Where(featureI => featureI.FeatureID == FeatureID).FirstOrDefault() as Feature;
                    if (feature != null && await DoesProgramSupportFeatures(programNumber) )
                    {
                        // User might switch programs on the Fitting page but they 
                        // haven't saved yet, so the LOCALGAIN features have the 
                        // new values, but the FeaturesValueExtension classifiers
                        // are out of order/not updated. We need to get the updated
                        // ones, just in case this is showing unsaved, updated data
                        // So, we're using GetProgramClassifiersFromSide() to get 
                        // the updated feature
                        // Something different needs to happen for Volume and PNR because
                        // the Features Table has duplicate FeatureIDs.
                        if (feature.FeatureID == "EVFT.PNR.GainDepths" ||
                            feature.FeatureID == "EVFT.Volume.GainDepths")
                        {
                            // Volume will pull the first classifier in the array--
                            // no matter what ASL is set to because there 
                            // is no selected ASL
                            // PNR will pull the first classifier in the array--
                            // this should be the "PNR" classifier
                            feature = _FeaturesHandler.GetProgramClassifiersFromSide(
                                Side,
                                feature.FeatureID,
                                uiProgramSlots[programNumber].ProgramIndex);
                        }

                        if (feature != null)
                        {
                            var intValues = feature?.FeatureValue as int[];
                            if (intValues != null && intValues.Length > 0)
                            {
                                // Add int Program VALUES.
                                if (TableViewModel?.TableRows != null)
                                {
                                    // Row 0 is the header row, so depth runs from 1 and value row
                                    // d takes intValues[d-1]. Capping at the value row count keeps
                                    // indexing inside the rows and the array. For example, 4 rows
                                    // and 5 values give depths 1 to 3, which fill rows 1 to 3 with
                                    // values 0 to 2.
                                    var maxDepths = Math.Min(TableViewModel.TableRows.Count - 1, intValues.Length);
                                    for (var depth = 1; depth <= maxDepths; depth++)
                                    {
                                        // This check needs at least a header plus one value row.
                                        // Reaching it means depth is below the row count, so
                                        // TableRows[depth] is in range.
                                        if (TableViewModel.TableRows.Count > 1 && TableViewModel.TableRows[depth] != null)
                                        {
                                            // Values are formatted with the invariant culture so
                                            // digits do not change with the UI locale. The -1 is
                                            // passed to ObjectName as it stands.
                                            TableViewModel.TableRows[depth].Values.Add(new ObjectName(-1, intValues[depth - 1].ToString(CultureInfo.InvariantCulture)));
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        public override void Dispose()
        {
            base.Dispose();
            // The token is cleared after unsubscribing, so a second Dispose does nothing.
            if (_PreviewSectionToken != null)
            {
                _EventAggregator.GetEvent<CombinedReportSectionEvent>()?.
                    Unsubscribe(_PreviewSectionToken);
                _PreviewSectionToken = null;
            }
        }
    }
}
