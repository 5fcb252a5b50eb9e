/*
 * Backs one section of the ADL report. The constructor stores the shared ADLViewModel, the title
 * and the section kind, then fills only what that kind needs. Chart sections take a model from
 * ADLViewModel.Charts. Bar chart sections take a program's per-environment use-time model.
 * Data-use sections format right and left total use time as whole numbers. Binaural sections may
 * set a NoData message. Observation chart sections wrap the chart of each observation that has
 * one. Observations sections keep only the stored values. Dispose releases the single chart view
 * model.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse2.Controls.Chart.Support;
using CyveZo.Fuse2.Patient.Models;
using CyveZo.Fuse2.Patient.Support;
using CyveZo.XPlatform.Common;
using Math = System.Math;

namespace CyveZo.Fuse2.Patient.ViewModels.DataLogging
{
    public class ReportViewModel : BaseViewModel
    {
        #region Members

        /// <summary>
        /// Filled only for ObservationChart sections; it stays null for every other kind.
        /// </summary>
        private ObservableCollection<ReportChartViewModel> _ObservationCharts;
        private ReportChartViewModel _ReportChartViewModel;

        #endregion

        #region Properties
        
        public string StartDateRight { get; private set; }
        public string StartDateLeft { get; private set; }
        public string TotalUseTimeRight { get; private set; }
        public string TotalUseTimeLeft { get; private set; }
        public ADLViewModel ADLViewModel { get; private set; }
        public ObservableCollection<ReportChartViewModel> ObservationCharts
        {
            get => _ObservationCharts;
            set => SetProperty(ref _ObservationCharts, value); 
        }
        public ReportChartViewModel ReportChartViewModel
        {
            get => _ReportChartViewModel;
            set => SetProperty(ref _ReportChartViewModel, value);
        }
        public ReportType ReportType { get; private set; }
        public ADLChart ADLChartType { get; private set; }
        /// <summary>
        /// Stays null unless the Binaural branch finds data missing or inconsistent.
        /// </summary>
        public ObjectName NoData { get; private set; }
        /// <summary>
        /// Copied from ADLViewModel only for Binaural sections; it stays false for every other
        /// kind.
        /// </summary>
        public bool IsBassDataValid { get; private set; }

        #endregion
        
        #region Constructor

        /// <summary>
        /// programIndex is read only for BarChart sections and otherwise defaults to 0.
        /// </summary>
        public ReportViewModel(IStringServiceManager stringService, ADLViewModel adlViewModel, ADLChart chartType, ObjectName title, ReportType reportType, int programIndex = 0) : base(stringService)
        {
            // The tables are registered before any branch below calls GetString with their keys.
            AddStrings(typeof(ADLLocalStrings));
            AddStrings(typeof(ADLGlobalStrings));
            ADLViewModel = adlViewModel;
            Title = title;
            ReportType = reportType;
            ADLChartType = chartType;

            // Observations sections need nothing beyond the stored title and view model.
            if (reportType == ReportType.Observations) return;
            if (reportType == ReportType.Chart)
                SetChart(chartType);
            else if (reportType == ReportType.BarChart)
                SetBarChart(programIndex);
            else if (reportType == ReportType.DataUse)
                SetTotalUseTime();
            else if (reportType == ReportType.Binaural)
            {
                IsBassDataValid = ADLViewModel.IsBassDataValid;
                SetBinauralChart();
            }
            else if (reportType == ReportType.ObservationChart)
            {
                SetObservationCharts();
            }
        }

        #endregion

        #region Private Methods
        private void SetObservationCharts()
        {
            if (ADLViewModel.AreObservationsAvailable)
            {
                if (ADLViewModel.Observations.Any(x => x.HasChart))
                {
                    ObservationCharts = new ObservableCollection<ReportChartViewModel>();
                    // Observations whose RelatedChartModel is null are skipped, so three charted
                    // observations with one missing model give two entries.
                    var chartObservations = ADLViewModel.Observations.Where(x => x.HasChart).ToList();
                    for (int observationIndex = 0; observationIndex < chartObservations.Count; observationIndex++)
                    {
                        var chartModel = chartObservations[observationIndex].RelatedChartModel;
                        if (chartModel != null)
                        {
                            // Each observation's description becomes the title of its chart.
                            var chartObjectName = chartObservations[observationIndex].Description;
                            ReportChartViewModel reportChartViewModel = new ReportChartViewModel(chartModel, chartObjectName);
                            ObservationCharts.Add(reportChartViewModel);
                        }
                    }
                }
            }
        }
        
        private void SetBarChart(int programIndex)
        {
            // ADLViewModel and the program entry are null-checked, but Programs is indexed
            // directly, so programIndex must lie between 0 and Count - 1, as the report's loop
            // passes it.
            if (ADLViewModel?.Programs[programIndex]?.UseTimePerProgramPerEnvChartModel != null)
            {
                ReportChartViewModel = new ReportChartViewModel(ADLViewModel?.Programs[programIndex]?.UseTimePerProgramPerEnvChartModel);
            }
        }

        private void SetBinauralChart()
        {
            if (ADLViewModel != null)
            {
                // This check runs first, so a TotalBassUseTime of 8 together with invalid bass
                // data shows the "4037" message, not the inconsistency message.
                if (!ADLViewModel.IsDataValid || ADLViewModel.TotalBassUseTime < 10)
                {
                    NoData = GetString("4037");
                    return;
                }

                // Reached only when the data is valid and TotalBassUseTime is at least 10.
                if (!ADLViewModel.IsBassDataValid)
                {
                    NoData = GetString(ADLLocalStrings.InconsistentDataMessage);
                    return;
                }
            }
        }

        private void SetChart(ADLChart chartType)
        {
            // A null ADLViewModel or a missing chart key leaves ReportChartViewModel null.
            if (ADLViewModel?.Charts.ContainsKey(chartType) ?? false)
            {
                ReportChartViewModel = new ReportChartViewModel(ADLViewModel.Charts[chartType]);
            }
        }

        private void SetTotalUseTime()
        {
            if (ADLViewModel == null) return;
            // Math.Round uses round-half-to-even by default, so 12.5 hours becomes "12" and 13.5
            // becomes "14". A side with no data logging gets an empty string. A total above
            // int.MaxValue makes Convert.ToInt32 throw OverflowException.
            TotalUseTimeRight = ADLViewModel.DataLoggingRight != null ? string.Format(CultureInfo.InvariantCulture, "{0}",
                Convert.ToInt32(Math.Round(ADLViewModel.DataLoggingRight.TotalUseTime))) : string.Empty;
            TotalUseTimeLeft = ADLViewModel.DataLoggingLeft != null ? string.Format(CultureInfo.InvariantCulture, "{0}",
                Convert.ToInt32(Math.Round(ADLViewModel.DataLoggingLeft.TotalUseTime))) : string.Empty;
        }

        /// <summary>
        /// Only ReportChartViewModel is disposed here; the entries in ObservationCharts are not.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            ReportChartViewModel?.Dispose();
        }

        #endregion

        /// <summary>
        /// String keys for GetString, registered through AddStrings in the constructor.
        /// </summary>
        [ExcludeFromCodeCoverage]
        private static class ADLLocalStrings
        {
            public const string DataLogging = "2870";
            public const string Start = "2890";
            public const string Reset = "2891";
            public const string Off = "2892";
            public const string RealTimeData = "9210";
            public const string Since = "3996";
            public const string TotalUseTime = "1871";
            public const string AverageUseTimePerDay = "3995";
            public const string Day21 = "1835";
            public const string Day14 = "1842";
            public const string Day7 = "1849";
            public const string Today = "1855";
            public const string Hours = "3807";
            public const string CrosUnavailableContent = "11014";

            public const string Binaural_Dir_Dir = "6471";
            public const string Binaural_Dir_Omni = "6472";

            public const string Binaural_Omni_Dir = "6473";
            public const string Binaural_Omni_Omni = "6474";

            public const string InconsistentDataMessage = "6656";

            public const string PercentCaption = "%";
        }
    }
}
