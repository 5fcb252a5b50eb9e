/*
 * Holds the data for one report chart: series, axes, categories and chart type taken from a
 * BaseChartModel, plus an optional title. The constructor reads these from the model once. Dispose
 * releases the series and category lists and clears the series, axis and category references, so
 * these properties are null afterwards.
 */
using System;
using System.Windows;
using CyveZo.Fuse2.Controls.Chart.Support;
using CyveZo.Fuse2.Patient.Models;
using CyveZo.Fuse2.Patient.Support;
using System.Diagnostics.CodeAnalysis;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.Patient.ViewModels.DataLogging
{
    public class ReportChartViewModel : IDisposable
    {
        public ChartSeries ChartSeries { get; private set; }
        public ChartAxis YAxis { get; private set; }
        public ChartAxis XAxis { get; private set; }
        public CategoryAxes Categories { get; private set; }
        public ChartType ChartType { get; private set; }
        public ReportType ReportType { get; private set; }
        public ObjectName ChartTitle { get; private set; }

        /// <summary>
        /// The title is optional; when none is given ChartTitle stays null.
        /// </summary>
        public ReportChartViewModel(BaseChartModel chartModel, ObjectName title = null)
        {
            ChartTitle = title;
            SetChartData(chartModel);
        }

        private void SetChartData(BaseChartModel chartModel)
        {
            Categories = chartModel.Categories;
            ChartSeries = chartModel.Series;
            YAxis = chartModel.YAxis;
            XAxis = chartModel.XAxis;
            ChartType = chartModel.ChartType;
        }

        public void Dispose()
        {
            // The null checks and clearing mean a second Dispose call finds nothing left to
            // release.
            if (ChartSeries != null)
            {
                ChartSeries.DisposeList();
                ChartSeries = null;
            }

            // The axes are only released, not disposed.
            YAxis = null;
            XAxis = null;

            if (Categories != null)
            {
                Categories.DisposeList();
                Categories = null;
            }
        }
    }
}
