/*
 * Builds a summary-report section that shows a hearing program's gains as a table: a header row of
 * frequencies, one row per input-level gain curve, then a compression-ratio row and an MPO row.
 * The constructor stores its services and fills the table only when a program is given and the ear
 * side differs from the session's CROS transmitter side. InitializeGainsTable chooses which curves
 * to show and passes them to PopulateGainsTableSection, which adds the rows in a fixed order.
 * Every row filters its curve points through GainFrequencies, so a row's values line up with the
 * header only when its curve has a point at each listed frequency.
 */
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.Summary.Models;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using System;
using System.Collections.Generic;
using System.Linq;
using DRANOZA.Fitting.Preferences;

namespace CyveZo.Fuse2.Summary.ViewModels
{
    public class GainsTableViewModel : HeaderedContentViewModel
    {
        #region Constants...
        /// <summary>
        /// IDs registered with the string service by AddStrings in the constructor and removed
        /// again in Dispose; GetString resolves them while the rows are being built.
        /// </summary>
        internal static class RunTimeStringIDs
        {
            public const string TARGET_RULE = "3149";// Target rule :
            public const string DSL = "836";
            public const string AUDIOGRAM = "837";
            public const string NAL_NL1 = "838";
            public const string NAL_RP = "1955";                
            public const string BAFA = "3939";                
            public const string NAL_NL2_ADULT = "5805";
            public const string NAL_NL2_PEDIATRIC = "6839";
            public const string DSLV5_Adult = "6409";
            public const string DSLV5_PEDIATRIC = "6299";
            public const string SOFT = "3563"; // Soft speech (50 dB)
            public const string AVERAGE = "3564"; // Average speech (65 dB)
            public const string LOAD = "3565"; // Loud speech (80 dB) 
            public const string CURRENT = "8017"; // Current 
            public const string ENDING = "8018"; // Ending GainSmart CR
            public const string CURRENT_GAIN = "8020";
            public const string END_GAIN = "8021";
            public const string CR = "3146"; // CR
            public const string MPO = "3147"; // MPO 
            public const string GAIN = "7962"; // Single gain
        }
        #endregion
        #region private members...
        private IStringServiceManager _stringService;
        private IUIProgram _UIProgram;
        /// <summary>
        /// Chooses between the end-gains section and the current-gains section in
        /// InitializeGainsTable.
        /// </summary>
        private GainsTableType _GainsTableType;
        private IPreferenceService _PreferenceService;
        private IConfigMan _ConfigMan;
        private IFittingAPISatisfyHandler _Satisfy;
        private IFittingAPIFeaturesHandler _FeaturesHandler;
        private IFittingAPISessionPropertiesHandler _Session;
        #endregion


        /// <summary>
        /// The strings are added and all fields assigned before InitializeGainsTable runs, because
        /// building the table reads _Satisfy, _FeaturesHandler and _Session and looks up the row
        /// labels. With no program, SectionContent is never set.
        /// </summary>
        public GainsTableViewModel(IStringServiceManager stringService, 
                                   ICyveZoDialogService cyvezoDialogService,
                                   SummaryReportType sectionReportType,
                                   EarSide earSide,
                                   IUIProgram uiProgram,
                                   GainsTableType gainsTableType,
                                   IPreferenceService preferenceService,
                                   IConfigMan configMan,
                                   IFittingAPISessionPropertiesHandler sessionProperties,                                   
                                   IFittingAPISatisfyHandler satisfy,
                                   IFittingAPIFeaturesHandler featuresHandler)
            : base(stringService, cyvezoDialogService, sectionReportType, earSide)
        {
            // Add runtime string 
            AddStrings(typeof(RunTimeStringIDs)); ;
            this._ConfigMan = configMan;
            this._PreferenceService = preferenceService;
            this._Session = sessionProperties;
            this._Satisfy = satisfy;
            this._FeaturesHandler = featuresHandler;

            _GainsTableType = gainsTableType;
            _stringService = stringService;
            _UIProgram = uiProgram;
            if (_UIProgram != null)
            {
                // With a null session the left side is null, which never equals EarSide, so the
                // table is built.
                if (_Session?.GetCrosTxSide() != EarSide)
                {                    
                    this.InitializeGainsTable();
                }
            }

        }

        /// <summary>
        /// Base cleanup runs first, then the runtime string IDs added in the constructor are
        /// removed.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            // Remove run-time strings
            RemoveStrings(typeof(RunTimeStringIDs));
        }

        #region private methods...
        
        private void InitializeGainsTable()
        {
            this.SectionContent = GenerateGainsTable();
            // Satisfy mode is checked for both ears together, not only this section's side; a
            // missing handler counts as not in satisfy mode.
            bool isInSatisfyMode = _Satisfy?.IsSatisfyEnabled(EarSide.Both) ?? false;
            CurveCollection gainCurvesToUse = _UIProgram.Responses;
            CurveCollection currentGainCurvesToUse = _UIProgram.SatisfyCurrentResponses;
            // Works on the result of Utils.Clone rather than on DisplayMPO itself; if that result
            // is not a DomainCurve the cast gives null, ConvertToIntegers is skipped and the MPO
            // row gets a header but no values.
            DomainCurve mpoCurveToUse = Utils.Clone(_UIProgram.DisplayMPO) as DomainCurve;
            mpoCurveToUse?.ConvertToIntegers();
            // In linear compression mode only the first curve of each collection is kept.
            // GetCurveInputLevelString then sees a one-curve collection and labels the row with
            // the single-gain string rather than a soft/average/loud level.
            if (IsLinearCompressionMode(_UIProgram.ProgramIndex))
            {
                if (gainCurvesToUse?.Count > 0 && _UIProgram?.Responses?.Count > 0)
                {
                    gainCurvesToUse = new CurveCollection()
                    {
                        _UIProgram.Responses[0]
                    };
                }
                if (currentGainCurvesToUse?.Count > 0 && _UIProgram?.SatisfyCurrentResponses?.Count > 0)
                {
                    currentGainCurvesToUse = new CurveCollection()
                    {
                        _UIProgram.SatisfyCurrentResponses[0]
                    };
                }
            }            

            // End gains always use Responses and CompressionRatio, whatever the satisfy state, and
            // return early so the current-gains title below is not applied.
            if (_GainsTableType == GainsTableType.SatisfyEndGains)
            {
                this.SectionNameStringID = RunTimeStringIDs.END_GAIN;// "8021" "End gains";

                PopulateGainsTableSection(gainCurvesToUse,
                                             _UIProgram.CompressionRatio,
                                             mpoCurveToUse,
                                             (TableViewModel)this.SectionContent);
                return;
            }

            // Otherwise show the current gains
            this.SectionNameStringID = RunTimeStringIDs.CURRENT_GAIN; //"8020"; // Gains table and currents 

            // In satisfy mode the current gains and CR come from the satisfy-specific properties;
            // otherwise the same program responses as for end gains are shown.
            if (isInSatisfyMode == true)
            {
                PopulateGainsTableSection(currentGainCurvesToUse,
                                             _UIProgram.SatisfyCurrentCR,
                                             mpoCurveToUse,
                                             (TableViewModel)this.SectionContent);
            }
            else
            {
                PopulateGainsTableSection(gainCurvesToUse,
                                               _UIProgram.CompressionRatio,
                                               mpoCurveToUse,
                                               (TableViewModel)this.SectionContent);
            }
        }

        /// <summary>
        /// Generate table section.
        /// </summary>
        private TableViewModel GenerateGainsTable()
        {
            return new TableViewModel { IsGainsFeatures = true };
        }

        /// <summary>
        /// Populate gains table section
        /// </summary>
        /// <param name="gainCurvesToUse">Input gains</param>
        /// <param name="crCurveToUse">CRs</param>
        /// <param name="mpoCurveToUse">MPOs</param>
        /// <param name="tableToAddto">The table to add to</param>
        private void PopulateGainsTableSection(CurveCollection gainCurvesToUse, IDomainCurve crCurveToUse, IDomainCurve mpoCurveToUse, TableViewModel tableToAddto)
        {
            // Rows are added in this order: header, input-level gains, CR, MPO. CR is rounded to
            // one decimal, gains to whole numbers, and the MPO was already converted to integers
            // in InitializeGainsTable.
            GenerateGainsTableHeaderRow(tableToAddto);
            AddGainsTableInputResponses(gainCurvesToUse, tableToAddto);
            crCurveToUse = RoundCurves(crCurveToUse, 1);
            AddTableRowFromCurve(this.GetString(RunTimeStringIDs.CR), crCurveToUse, tableToAddto);

            AddTableRowFromCurve(this.GetString(RunTimeStringIDs.MPO), mpoCurveToUse, tableToAddto);
        }

        /// <summary>
        /// Rounds the curves.
        /// </summary>
        /// <param name="curveToRound">The curve to round.</param>
        /// <param name="decimals">The decimals.</param>
        /// <returns></returns>
        private IDomainCurve RoundCurves(IDomainCurve curveToRound, int decimals)
        {
            // Rounds the points of the object Clone returns rather than the caller's curve. A null
            // input, or one that is not a DomainCurve, gives null, and a null curve later yields a
            // row with a header and no values.
            var clonedCurve = (curveToRound as DomainCurve)?.Clone() as DomainCurve;
            if (clonedCurve != null)
            {
                foreach (DomainPoint point in clonedCurve.CurvePoints)
                {
                    // AwayFromZero sends midpoints up in magnitude: with zero decimals 12.5
                    // becomes 13 and -12.5 becomes -13; with one decimal 2.25 becomes 2.3.
                    point.Intensity = Math.Round(point.Intensity, decimals, MidpointRounding.AwayFromZero);
                }
            }

            return clonedCurve;
        }

        /// <summary>
        /// The frequencies at which we get input levels. Uses the side with active product.
        /// </summary>
        private List<Int16> GainFrequencies
        {
            get
            {
                // Without a session the list is empty, so the header row has only its blank first
                // cell and no curve point passes the frequency filter.
                if (_Session == null)
                {
                    return new List<short>();
                }

                // The right ear's product is preferred; the left one is used only when the right
                // is null.
                IActiveProduct product = _Session.RightActiveProduct != null ? _Session.RightActiveProduct : _Session.LeftActiveProduct;
                // Each read of this property also refreshes IsLimitedHandle as a side effect.
                IsLimitedHandle = _Session.IsCICWireless(product.ProductStore);
                // ToList makes a new list, so removing an entry below leaves the fitting rule's
                // own frequencies untouched.
                List<short> frequencies = ((CyveZo.XPlatform.FittingRules.FittingRule)product.FittingRule).GainFrequencies.ToList();
                if (IsLimitedHandle)
                {
                    // For a CIC wireless product the 8000 Hz column is dropped from the header
                    // and, through the same filter, from every row.
                    int idx = frequencies.IndexOf(8000);

                    if (idx >= 0)
                    {
                        frequencies.RemoveAt(idx);
                    }
                }

                return frequencies;
            }
        }

        /// <summary>
        /// Written only by the GainFrequencies getter.
        /// </summary>
        private bool IsLimitedHandle { get; set; }

        /// <summary>
        /// Generates the gains table's header row and adds it to tableToAddto
        /// </summary>
        /// <param name="tableToAddto">The table to add to</param>
        private void GenerateGainsTableHeaderRow(TableViewModel tableToAddto)
        {
            // The header row's own label is an empty ObjectName, so the frequency labels sit above
            // the value columns of the rows below.
            var headerRow = AddNewTableRow(new ObjectName(), tableToAddto);
            var tableFrequencies = GainFrequencies;
            foreach (var freqString in tableFrequencies)
            {
                string s = freqString.ToString();
                // Frequencies of 1000 and above are shown in kHz with one decimal: 1500 becomes
                // "1.5K", and 1250 becomes "1.2K" because Math.Round defaults to rounding
                // midpoints to even. The decimal separator follows the current culture.
                if (freqString >= 1000)
                {
                    s = (Math.Round((decimal)freqString / (decimal)1000, 1)).ToString() + "K";
                }

                headerRow.Values.Add(new ObjectName(-1, s));
            }
        }

        /// <summary>
        /// Adds the gains table's input responses (loud, avg, soft) to tableToAddto
        /// </summary>
        /// <param name="gainCurves">The gain curves to add to the table</param>
        /// <param name="tableToAddto">The table to add to</param>
        private void AddGainsTableInputResponses(CurveCollection gainCurves, TableViewModel tableToAddto)
        {
            // One row per curve, in collection order; the label is taken from the unrounded curve,
            // whose input level is the one that matters.
            foreach (var gainCurveI in gainCurves)
            {
                var roundedGainCurveI = RoundCurves(gainCurveI, 0);
                AddTableRowFromCurve(GetCurveInputLevelString(gainCurveI, gainCurves), roundedGainCurveI, tableToAddto);
            }
        }

        /// <summary>
        /// Adds a table row.
        /// </summary>
        /// <param name="rowName">Name of the row.</param>
        /// <param name="curve">The curve.</param>
        /// <param name="tableToAddto">The table to add to.</param>
        private void AddTableRowFromCurve(ObjectName rowName, IDomainCurve curve, TableViewModel tableToAddto)
        {
            var tableRowValues = AddNewTableRow(rowName, tableToAddto);
            AddTableRowValuesFromCurve(curve, tableRowValues);
        }

        /// <summary>
        /// Adds a new table row to tableToAddTo with the given name
        /// </summary>
        /// <param name="rowName">Name of the row.</param>
        /// <param name="tableToAddto">The table to add to.</param>
        private TableRowViewModel AddNewTableRow(ObjectName rowName, TableViewModel tableToAddto)
        {
            var tableRowValues = new TableRowViewModel() { RowHeader = rowName, Values = new List<object>() };
            tableToAddto.TableRows.Add(tableRowValues);
            return tableRowValues;
        }

        /// <summary>
        /// Adds values from curve (at the appropriate frequencies to tableRowValues)
        /// </summary>
        /// <param name="curve">The curve.</param>
        /// <param name="tableRowValues">The table row values.</param>
        private void AddTableRowValuesFromCurve(IDomainCurve curve, TableRowViewModel tableRowValues)
        {
            // GainFrequencies is re-read for every row, so the session is queried again and the
            // same CIC filtering applies here as in the header.
            var tableFrequencies = GainFrequencies;
            if (curve != null)
            {
                var curvePoints = curve.CurvePoints;
                if (curvePoints != null)
                {
                    // Values are added in the curve's point order, not the header's order, and
                    // points at frequencies outside the list are dropped.
                    curve.CurvePoints.Where(pointI => tableFrequencies.Contains(pointI.Frequency)).ToList().ForEach(curvePointI =>
                    {
                        tableRowValues.Values.Add(new ObjectName(-1, curvePointI.Intensity.ToString()));
                    });
                }
            }
        }

        /// <summary>
        /// Gets the curveInputLevelString  (low, avg, loud)
        /// </summary>
        /// <param name="gainCurveI">The gain curve i.</param>
        /// <param name="gainCurves">The gain curves.</param>
        private ObjectName GetCurveInputLevelString(IDomainCurve gainCurveI, CurveCollection gainCurves)
        {
            // A single curve gets the single-gain label, the same ID as GAIN, whatever its input
            // level.
            if (gainCurves.Count == 1)
            {
                return GetString("7962");
            }

            if (gainCurveI.SoundInputLevel == InputLevel.Soft)
            {
                return this.GetString(RunTimeStringIDs.SOFT);
            }

            if (gainCurveI.SoundInputLevel == InputLevel.Medium)
            {
                return this.GetString(RunTimeStringIDs.AVERAGE);
            }

            if (gainCurveI.SoundInputLevel == InputLevel.Loud)
            {
                return this.GetString(RunTimeStringIDs.LOAD);
            }

            // A curve with any other input level gets an empty row label.
            return new ObjectName();
        }

        /// <summary>
        /// Removes the middle curve.
        /// </summary>
        /// <returns></returns>
        private CurveCollection RemoveMiddleCurve(CurveCollection curveCollectionToRemoveFrom)
        {
            CurveCollection highAndLowCurves = new CurveCollection();
            // Only a collection of exactly three curves gives a result, the first and third;
            // anything else, including null, gives an empty collection.
            if (curveCollectionToRemoveFrom != null && curveCollectionToRemoveFrom.Count == 3)
            {
                highAndLowCurves.Add(curveCollectionToRemoveFrom[0]);//high (50) curve
                highAndLowCurves.Add(curveCollectionToRemoveFrom[2]);//low (80) curve
            }
            return highAndLowCurves;
        }
        

        /// <summary>
        /// Determines whether [is linear compression mode] [the specified program index].
        /// </summary>
        /// <param name="programIndex">Index of the program.</param>
        /// <returns>
        ///   <c>true</c> if [is linear compression mode] [the specified program index]; otherwise, <c>false</c>.
        /// </returns>
        private bool IsLinearCompressionMode(int programIndex)
        {
            // Looks up the compression-mode feature for this section's ear side; a missing
            // feature, a feature that is not a Feature, or a value that is not a FeatureValue all
            // give false.
            Feature feature = _FeaturesHandler.GetProgramFeatureById(EarSide, "JALLERIX.CompressionMode", programIndex) as Feature;

            return ((feature?.FeatureValue) as FeatureValue)?.FeatureValueId == "Linear";
        }
        #endregion        
    }
}
