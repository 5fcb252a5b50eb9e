using System;
using System.Windows;
using System.Windows.Media;
using CyveZo.Fuse2.Controls.Chart.Support;
using CyveZo.Fuse2.Patient.Models;
using CyveZo.Fuse2.Patient.ViewModels.DataLogging;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.CloudCommonData;

namespace CyveZo.Fuse2.Patient.Support;

/// <summary>
/// Class responsible for creating charts associated with Observation only
/// </summary>
public class ObservationHelper
{

    /// <summary>
    /// Observations that have related Charts
    /// </summary>
    private static class ADLObservationWithChartsIDs
    {
        /// <summary>
        /// Only observations with one of these IDs get a usage-time chart; all others are left
        /// untouched.
        /// </summary>
        public const int ListeningEnv = 1918;
        public const int Noisy_Environments = 1900;
        public const int NumberOfBoots = 1901;
        public const int Quiet_Environments = 1903;
        public const int SpeechEnv = 1917;
    }

    private readonly IStringServiceManager _StringServiceManager;
    private readonly IFittingAPIFeaturesHandler _FeaturesHandler;
    private Color _ColorRight;
    private Color _ColorLeft;
    private EarSide _TxSide;

    /// <summary>
    /// Constructor
    /// </summary>
    public ObservationHelper(IStringServiceManager stringServiceManager, ClassifierHandleTypes classifierHandleType,
        IFittingAPIFeaturesHandler featuresHandler, Fuse2.FittingFrameWorkAPI.Interfaces.IFittingAPICrosBiCrosHandler crosHandler)
    {
        _StringServiceManager = stringServiceManager;
        _FeaturesHandler = featuresHandler;

        _ClassifierHandleType = classifierHandleType;
        // Without CROS/BiCROS, Both is used so that neither side is filtered out below.
        _TxSide = crosHandler.CrosBiCrosEnabled() ? crosHandler.TxSide : EarSide.Both;

        // Both brushes must resolve to SolidColorBrush; a missing resource throws here, at
        // construction.
        SolidColorBrush r = Application.Current.TryFindResource("RightEarBrush") as SolidColorBrush;
        _ColorRight = r.Color;

        SolidColorBrush l = Application.Current.TryFindResource("LeftEarBrush") as SolidColorBrush;
        _ColorLeft = l.Color;
    }

    /// <summary>
    /// Charts to the observations that need them.
    /// </summary>
    public void AddChartsToObservations(ADLViewModel adlViewModel)
    {
        // A null model or null list makes this test false rather than returning, and the loop
        // below then runs zero times because the lifted comparison is false.
        if (adlViewModel?.Observations?.Count == 0)
        {
            return;
        }

        for (int i = 0; i < adlViewModel?.Observations?.Count; i++)
        {
            Observation observation = adlViewModel.Observations[i];
            long id = observation.ID;
            // If Observation has related charts
            if (id == ADLObservationWithChartsIDs.Noisy_Environments
                || id == ADLObservationWithChartsIDs.NumberOfBoots
                || id == ADLObservationWithChartsIDs.Quiet_Environments
                || id == ADLObservationWithChartsIDs.SpeechEnv
                || id == ADLObservationWithChartsIDs.ListeningEnv)
            {
                /// With CROS / BiCROS, the usageTime of environment will only be shown 
                /// for the device that receives the sound environment and not for the TX devices.
                if (_TxSide != EarSide.Right)
                {
                    // Right
                    CreateUseTimePerEnvChart(observation, adlViewModel.DataLoggingRight);
                }

                // The right chart is built first when both sides run, so the left series is the
                // one merged into an existing chart.
                if (_TxSide != EarSide.Left)
                {
                    // Left
                    CreateUseTimePerEnvChart(observation, adlViewModel.DataLoggingLeft);
                }

            }
        }
    }

    private Fuse2.Controls.Chart.Support.ChartAxis SetYAxis(double min, double max)
    {
        ChartAxis axis = new ChartAxis();

        // The step is a tenth of the range, rounded to whole tens, and never under 5: a range of
        // 1234 gives round(12.34)*10 = 120, a range of 200 gives 20, and 30 gives 5.
        double step = Math.Max((Math.Round((max - min) / 100)) * 10, 5);
        axis.Min = -(step - 1);
        axis.MajorStep = axis.MinorStep = step;
        axis.Max = max + (step - 1);
        return axis;
    }

    /// <summary>
    /// Check ADL to see what data is there, 
    /// then call AddChartToObservation which will create a Chart with that data and add it to the correct Observation
    /// </summary>
    private void CreateUseTimePerEnvChart(Observation observation, DataLoggingBase dataLoggingSide)
    {
        if (dataLoggingSide?.Properties != null)
        {
            BaseChartModel chartModel = new BaseChartModel();

            chartModel.ChartType = ChartType.Bar;

            chartModel.YAxis = new Fuse2.Controls.Chart.Support.ChartAxis();

            // Same step rule as SetYAxis, applied from zero to the total use time: 1234 gives a
            // step of 120, a minimum of -119 and a maximum of 1353.
            double step = Math.Max((Math.Round((dataLoggingSide.TotalUseTime) / 100)) * 10, 5);
            chartModel.YAxis.Min = -(step - 1);
            chartModel.YAxis.MajorStep = chartModel.YAxis.MinorStep = step;
            chartModel.YAxis.Max = dataLoggingSide.TotalUseTime + (step - 1);

            chartModel.YAxis.Label = _StringServiceManager.GetString("3807");

            chartModel.Categories = AddEnvironmentCategories();

            chartModel.Series = new ChartSeries();

            Points points = new Points();
            points.Direction = dataLoggingSide.Side == EarSide.Left ? Fuse2.Controls.Chart.Support.Direction.Left : Fuse2.Controls.Chart.Support.Direction.Right;
            points.Color = dataLoggingSide.Side == EarSide.Left ? _ColorLeft : _ColorRight;
            points.LabelFormatString = "{0:0}";

            // Seven environment columns are read from the histogram; the category list must stay
            // in the same order and count as the points added here.
            for (int j = 0; j < 7; j++)
            {
                // With the combined classifier two of the seven environments are not shown
                if (_ClassifierHandleType == ClassifierHandleTypes.ClassifierHandle75)
                {
                    // Columns 2 and 4 are dropped, leaving five points to match the five
                    // categories built for SevenEnvs.
                    if (j == 2 || j == 4)
                    {
                        continue;
                    }
                }

                double yPoint = 0;
                // Summing the four preset rows gives one environment's usage across all presets.
                for (int k = 0; k < 4; k++)
                {
                    // The cast throws if Properties is not AdlPropertiesBasic.
                    yPoint += ((XPlatform.ADL.AdlPropertiesBasic)dataLoggingSide.Properties).HistogramOnClassifiedEnvironmentPerPreset[k, j];
                }

                points.Add(new Fuse2.Controls.Chart.Support.Point(0, yPoint));
            }

            chartModel.Series.Add(points);

            AddChartToObservation(chartModel, observation);
        }
    }

    private CategoryAxes AddEnvironmentCategories()
    {
        CategoryAxes categoryAxes = new CategoryAxes();
        // Category order must match the histogram columns that are kept: 0, then 1 and 3 or 1 to
        // 4, then 5 and 6.
        categoryAxes.Add(new ChartAxis(_StringServiceManager.GetString("3472")));
        if (_ClassifierHandleType == ClassifierHandleTypes.ClassifierHandle75)
        {
            // In SevenEnvs the two kept middle columns take their names from the features handler.
            categoryAxes.Add(new ChartAxis(_StringServiceManager.GetString(_FeaturesHandler.GetCombinedClassifierName(1))));
            categoryAxes.Add(new ChartAxis(_StringServiceManager.GetString(_FeaturesHandler.GetCombinedClassifierName(3))));
        }
        else
        {
            // TenEnvs
            categoryAxes.Add(new ChartAxis(_StringServiceManager.GetString("3473")));
            categoryAxes.Add(new ChartAxis(_StringServiceManager.GetString("3474")));
            categoryAxes.Add(new ChartAxis(_StringServiceManager.GetString("3475")));
            categoryAxes.Add(new ChartAxis(_StringServiceManager.GetString("3476")));
        }
        categoryAxes.Add(new ChartAxis(_StringServiceManager.GetString("3477")));
        categoryAxes.Add(new ChartAxis(_StringServiceManager.GetString("3478")));
        return categoryAxes;
    }

    /// <summary>
    /// Assigned in the constructor, so this default only stands until that assignment runs.
    /// </summary>
    private CyveZo.XPlatform.Common.ClassifierHandleTypes _ClassifierHandleType = ClassifierHandleTypes.ClassifierHandle77;

    /// <summary>
    /// Add a Chart object that is associated with its respective Observation prior to sending the data to
    /// be added into the ADLViewCollection.
    /// </summary>
    /// <param name="chartModel">Main object to store variables associated with Chart</param>
    /// <param name="observation">ADLViewCollection item being given the chartModel</param>
    private static void AddChartToObservation(BaseChartModel chartModel, Observation observation)
    {
        // A second side merges into the first chart: the axis grows to the larger maximum and the
        // series is appended. The minimum is not updated, so it keeps the first side's value.
        if (observation.RelatedChartModel != null)
        {
            if (chartModel.YAxis.Max > observation.RelatedChartModel.YAxis.Max)
            {
                observation.RelatedChartModel.YAxis.Max = chartModel.YAxis.Max;
                observation.RelatedChartModel.YAxis.MajorStep = chartModel.YAxis.MajorStep;
                observation.RelatedChartModel.YAxis.MinorStep = chartModel.YAxis.MinorStep;
            }
            // Only the first series is taken; CreateUseTimePerEnvChart always builds exactly one.
            observation.RelatedChartModel.Series.Add(chartModel.Series[0]);
            return;
        }
        observation.RelatedChartModel = chartModel;
        return;
    }
}
