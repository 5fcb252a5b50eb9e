/*
 * Builds a bar chart of how each program's logged use time splits as a percentage of the total,
 * for the left and right ear. The constructor picks one ADL per side, leaving out the CROS/BiCROS
 * transmitter side, and builds the axis, categories and series only when at least one ADL passes
 * IsADLValid. Categories come from program names merged across both sides and sorted by program
 * index, while each side's Points hold one percentage per program in that side's Programs order.
 * The right side is handled before the left for both the merged names and the series. Dispose
 * empties the lists and clears the chart members.
 */
using DRANOZA.Fitting.Preferences;
using Prism.Events;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.Controls.Chart.Support;
using CyveZo.Fuse2.Summary.Models;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace CyveZo.Fuse2.Summary.ViewModels
{
    /// <summary>
    /// Class is used to hold Program Usage Data
    /// </summary>
    public class ProgramUsageViewModel : ReportSectionBase
    {
        #region[Constants]

        /// <summary>
        /// String IDs resolved through GetString; PERCENT supplies the Y-axis label text.
        /// </summary>
        public const string USE_TIME_PER_PROGRAM = "1874";
        public const string PERCENT = "3804";

        const double VolYMin = -14;
        const double VolYMax = 14;
        const double VolYMinorStepSize = 3;
        const double VolYMajorStepSize = 6;
        /// <summary>
        /// The percent axis runs from 9 below 0 to 9 above 100, with minor and major ticks both
        /// every 10.
        /// </summary>
        const double PctYMin = -9;
        const double PctYMax = 109;
        const double PctMinorStepSize = 10;
        const double PctMajorStepSize = 10;

        #endregion

        #region[Properties]
        /// <summary>
        /// Used to set/get chartseries data
        /// </summary>
        public ChartSeries ChartSeries { get; set; }

        /// <summary>
        /// Used to set/get Y axis data
        /// </summary>
        public ChartAxis YAxis { get; set; }

        /// <summary>
        /// Used to get/set category axis data
        /// </summary>
        public CategoryAxes Categories { get; set; }

        /// <summary>
        /// Used to set/get chart type
        /// </summary>
        public ChartType ChartType { get; set; }

        /// <summary>
        /// Backing field for IsChartDataValid, written through SetProperty. When it is false the
        /// constructor never sets ChartType, YAxis, Categories or ChartSeries.
        /// </summary>
        private bool _IsChartDataValid;
        public bool IsChartDataValid
        {
            get { return _IsChartDataValid; }
            set { SetProperty(ref _IsChartDataValid, value); }
        }

        #endregion

        #region[Constructor]
        /// <summary>
        /// Constructor
        /// </summary>
        public ProgramUsageViewModel(IStringServiceManager stringService, ICyveZoDialogService cyvezoDialogService,
                                     SummaryReportType sectionReportType, EarSide earSide, IFittingAPIADLHandler fittingAPIADLHandler, IFittingAPICrosBiCrosHandler crosHandler)
            : base(stringService, cyvezoDialogService, sectionReportType, earSide)
        {
            // A side becomes null when CROS/BiCROS is enabled and that side is the transmitter, so
            // it drops out of every later step; the null-conditional also gives null when no ADL
            // handler is passed.
            IADL aDLleft = (crosHandler.CrosBiCrosEnabled() && crosHandler.TxSide == EarSide.Left) ? null : fittingAPIADLHandler?.GetADL(EarSide.Left);
            IADL aDLright = (crosHandler.CrosBiCrosEnabled() && crosHandler.TxSide == EarSide.Right) ? null : fittingAPIADLHandler?.GetADL(EarSide.Right);
            // One valid side is enough; e.g. with the left side as CROS transmitter, the right ear
            // alone is charted.
            IsChartDataValid = IsADLValid(aDLright) || IsADLValid(aDLleft);
            if (IsChartDataValid)
            {
                ChartType = ChartType.Bar;
                InitializeYAxis();
                InitializeCategories(aDLleft, aDLright);
                InitializeChartSeries(aDLleft, aDLright);
            }
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            // Lists are emptied through DisposeList and then dropped; YAxis holds no list and is
            // only cleared.
            if (ChartSeries != null)
            {
                ChartSeries.DisposeList();
                ChartSeries = null;
            }

            YAxis = null;

            if (Categories != null)
            {
                Categories.DisposeList();
                Categories = null;
            }
        }
        #endregion

        #region[Private]
        /// <summary>
        /// This is used to initialize chart series with the percent of use time per program
        /// </summary>
        private void InitializeChartSeries(IADL aDLleft, IADL aDLright)
        {
            ChartSeries = new ChartSeries();
            Points leftPointData = GeneratePercentUseTimePerProgramPerSide(aDLleft);
            Points rightPointData = GeneratePercentUseTimePerProgramPerSide(aDLright);
            // Right is added before left, matching the order names are merged in
            // InitializeCategories. A side that fails IsADLValid is passed in as a null Points.
            ChartSeries.Add(rightPointData);
            ChartSeries.Add(leftPointData);
        }

        /// <summary>
        /// Initialize Categories object type - one category per program
        /// </summary>
        private void InitializeCategories(IADL aDLleft, IADL aDLright)
        {
            Categories = new CategoryAxes();
            Dictionary<int, string> programNames = new Dictionary<int, string>();

            // Right runs first, so for a shared program index the right side's name comes before
            // the '|' in the merged label.
            AddCategoriesPerSide(aDLright, programNames);
            AddCategoriesPerSide(aDLleft, programNames);

            // Dictionary key order is not defined, so the indexes are sorted ascending to fix the
            // category order; e.g. keys {3, 1} give categories for 1 then 3.
            List<int> sortedPrograms = programNames.Keys.ToList();
            sortedPrograms.Sort();
            foreach (var programIndex in sortedPrograms)
            {
                ObjectName name = new ObjectName(0, programNames[programIndex]);
                Categories.Add(new ChartAxis(name));
            }
            
        }

        private void AddCategoriesPerSide(IADL adl, Dictionary<int, string> programNames)
        {
            if (IsADLValid(adl))
            {
                foreach (var program in adl.Programs)
                {
                    // The new name is compared with the whole stored label; e.g. stored 'A' and
                    // new 'B' give 'A|B', while a repeated 'A' leaves 'A' unchanged.
                    if (programNames.ContainsKey(program.ProgramIndex))
                    {
                        // ADL hold several Program Name IDs, sometimes we need to combine several IDs per program
                        // for example ADL holds 'Oticon' and 'Public Safety' for the same Program Slot and we 
                        // to display both strings. 
                        string existingName = programNames[program.ProgramIndex];
                        ObjectName newName = GetString(program.ProgramNameId);
                        if (newName.StringValue != existingName)
                        {
                            programNames[program.ProgramIndex] += "|" + newName.StringValue;
                        }
                    }
                    else
                    {
                        ObjectName name = GetString(program.ProgramNameId);
                        programNames.Add((program.ProgramIndex), name.StringValue);
                    }
                }
            }
        }

        private void InitializeYAxis()
        {
            YAxis = new ChartAxis();
            YAxis.Min = PctYMin;
            YAxis.Max = PctYMax;
            YAxis.MinorStep = PctMinorStepSize;
            YAxis.MajorStep = PctMajorStepSize;
            YAxis.Label = new ObjectName(-1, GetString(PERCENT).StringValue);
        }

        /// <summary>
        /// The total is the sum of UseTimePerPreset when that array has entries, otherwise the
        /// ADL's own TotalUseTime; an invalid ADL gives 0. E.g. presets [2, 6] give 8.
        /// </summary>
        private double ComputeTotalUseTime(IADL adlSide)
        {
            double totalUseTime = 0.0;
            if (IsADLValid(adlSide))
            {
                if (adlSide.Properties.UseTimePerPreset.Length > 0)
                {
                    for (int i = 0; i < adlSide.Properties.UseTimePerPreset.Length; i++)
                    {
                        totalUseTime += adlSide.Properties.UseTimePerPreset[i];
                    }
                }
                else
                {
                    totalUseTime = adlSide.Properties.TotalUseTime;
                }
            }

            return totalUseTime;
        }

        /// <summary>
        /// Returns null for an invalid ADL, an empty Points when it has no programs, and otherwise
        /// one point per non-null program, in adl.Programs order, each at x 0 with y as its percent
        /// of total use time.
        /// </summary>
        private CyveZo.Fuse2.Controls.Chart.Support.Points GeneratePercentUseTimePerProgramPerSide(IADL adlSide)
        {
            CyveZo.Fuse2.Controls.Chart.Support.Points chartPoint = null;

            if (IsADLValid(adlSide))
            {
                chartPoint = new CyveZo.Fuse2.Controls.Chart.Support.Points()
                {
                    Direction = adlSide.Side == EarSide.Left ? Direction.Left : Direction.Right,
                    Color = GetSideColor(adlSide),
                    LabelFormatString = "{0:0.0}%"
                };
                if (adlSide.Programs.Any()) // Only display when we have a program
                {
                    for (int i = 0; i < adlSide.Programs.Count; i++)
                    {
                        IADLProgram adlProgram = adlSide.Programs[i];
                        if (adlProgram != null)
                        {
                            // ProgramIndex is 1-based. Program 1 reads UseTimePerPreset[0]. An
                            // index outside the array counts as no use time.
                            int programIndex = adlProgram.ProgramIndex - 1;
                            // E.g. presets [2, 6] and ProgramIndex 2 read 6; with a total of 8 the
                            // point is 6 / 8 * 100 = 75, labelled '75.0%'. When UseTimePerPreset
                            // is empty every program reads 0 and the total falls back to
                            // TotalUseTime.
                            double programUseTime = (programIndex >= 0 && programIndex < adlSide.Properties.UseTimePerPreset.Length) ? adlSide.Properties.UseTimePerPreset[programIndex] : 0.0;
                            // The total is recomputed for each program, but it depends only on
                            // adlSide, so every point of a side uses the same divisor.
                            chartPoint.Add(new CyveZo.Fuse2.Controls.Chart.Support.Point(0, (programUseTime / ComputeTotalUseTime(adlSide) * 100)));
                        }
                    }
                }
            }
            return chartPoint;
        }

        /// <summary>
        /// Color used in Chart Components
        /// </summary>
        private Color GetSideColor(IADL adlSide)
        {
            // Both brushes are looked up from application resources on every call, and only the
            // one matching the ADL's side is used.
            SolidColorBrush rightSideColor = Application.Current.TryFindResource("RightEarBrush") as SolidColorBrush;
            SolidColorBrush leftSideColor = Application.Current.TryFindResource("LeftEarBrush") as SolidColorBrush;
            return adlSide.Side == EarSide.Left ? leftSideColor.Color : rightSideColor.Color;
        }

        /// <summary>
        /// Evaluating ADL validity
        /// </summary>
        private bool IsADLValid(IADL adl)
        {
            // An ADL counts as usable only if it exists, has Properties and Programs, and reports
            // IsDataValid; every chart step checks this before reading it.
            return adl != null
                && adl.Properties != null
                && adl.Programs != null
                && adl.IsDataValid;
        }
        #endregion
    }
}
