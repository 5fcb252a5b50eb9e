using CyveZo.Fuse.ADLDataManager;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.UI.Support;
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace CyveZo.Fuse.UI.CustomControls
{
    /// <summary>
    /// Interaction logic for ADLPopupWindow.xaml
    /// </summary>
    public partial class ADLPopupWindow : Window
    {
        private ISession _Session;                       // Session object
        private IConfigMan _ConfigMan;                   // IConfigMan object (holds important configuration information for session)
        private int _HIProgramIndex;                     // The current HI program index
        private int _ProgramIndex;                       // The current program index

        // Local string IDs
        private class LocalStrings
        {
            public const string AvgVolAdj = "3987";      // Average Volume Adjustment
            public const string AvgHrsPerEnv = "4023";   // Average Hours per Environment
            public const string LeftSide = "2810";       // Left Side
            public const string RightSide = "2811";      // Right Side
            public const string WindowTitle = "1874";    // ADL Overview
        }

        /// <summary>
        /// The HI program index.
        /// Will update the UI when a new value is set.
        /// </summary>
        public int HIProgramIndex
        {
            get
            {
                return _HIProgramIndex;
            }
            set
            {
                _HIProgramIndex = value;

                // Refreshes both ear sides on every set, even when the value is unchanged.
                UpdateData();
            }
        }

        /// <summary>
        /// The program index.
        /// Will update the UI when a new value is set.
        /// </summary>
        public int ProgramIndex
        {
            get
            {
                return _ProgramIndex;
            }
            set
            {
                _ProgramIndex = value;

                UpdateData();
            }
        }

        /// <summary>
        /// Create a new ADLPopupWindow.
        /// </summary>
        /// <param name="ADLHIProgramIndex">The HI program index.</param>
        /// <param name="ADLProgramIndex">The program index.</param>
        /// <param name="session">Session object.</param>
        /// <param name="configMan">IConfigMan object.</param>
        public ADLPopupWindow(int ADLHIProgramIndex, int ADLProgramIndex, ISession session, IConfigMan configMan)
        {
            // Registers the LocalStrings IDs under "ADLPopupWindow"; the Title lookup below
            // depends on this key.
            UIStringHelper.Instance.AddStrings("ADLPopupWindow", typeof(LocalStrings));

            _Session = session;
            _ConfigMan = configMan;

            // Must come before the index setters below: each setter calls UpdateData, which writes
            // to the named controls created here.
            InitializeComponent();

            // Each assignment refreshes both sides, so the first refresh runs with ProgramIndex
            // still at its default of 0. The explicit UpdateData call then repeats the refresh
            // with both values set.
            HIProgramIndex = ADLHIProgramIndex;
            ProgramIndex = ADLProgramIndex;

            UpdateData();

            // Strings
            Title = UIStringHelper.Instance.Strings["ADLPopupWindow"]["WindowTitle"].StringValue;

            // Sizing
            this.SizeToContent = SizeToContent.WidthAndHeight;
        }
        
        /// <summary>
        /// Retrieve ADL data from the session and display it in the UI.
        /// </summary>
        private void UpdateData()
        {
            // Setup the TextBox and BarChart controls with data from the session (if available)

            string barChartADLParameterID = "";

            // Only HI program indices 1 to 4 map to a histogram parameter; any other value leaves
            // the ID empty, and it is still passed on for both sides.
            switch (HIProgramIndex)
            {
                case 1:
                    barChartADLParameterID = "ADLHistogramOnClassifiedEnvironmentP1";
                    break;
                case 2:
                    barChartADLParameterID = "ADLHistogramOnClassifiedEnvironmentP2";
                    break;
                case 3:
                    barChartADLParameterID = "ADLHistogramOnClassifiedEnvironmentP3";
                    break;
                case 4:
                    barChartADLParameterID = "ADLHistogramOnClassifiedEnvironmentP4";
                    break;
            }


            // Setup the data for the right side summary
            GetADLData(barChartADLParameterID, EarSide.RIGHT_EAR, AvgVolAdjustmentRight, barChartRight, RightSideSummary);

            // Setup the data for the left side summary
            GetADLData(barChartADLParameterID, EarSide.LEFT_EAR, AvgVolAdjustmentLeft, barChartLeft, LeftSideSummary);
        }

        /// <summary>
        /// Retrieve ADL data for use with the UI.
        /// </summary>
        /// <param name="side">The ear side.</param>
        /// <param name="textControl">The textbox to display the information.</param>
        /// <param name="barChart">The bar chart control to display the data.</param>
        /// <param name="summary">The side summary panel with data for the specific preset.</param>
        private void GetADLData(string barChartADLParameterID, EarSide side, TextBlock textControl, BarChart barChart, FrameworkElement summary)
        {
            // Clear any existing data
            textControl.Text = "";
            // Cleared first so a side without an active product or ADL data shows nothing rather
            // than the previous program's values.
            summary.DataContext = null;

            ObjectName textFormatString = _ConfigMan.StrServiceManager.GetString(LocalStrings.AvgVolAdj);
            ActiveProduct activeProduct = _Session.GetActiveProduct(side);
            if (activeProduct != null)
            {
                ADLData adlData = ADLDataHelper.GetADLData(side, _Session);

                if (adlData != null)
                {
                    // ProgramIndex is used as a zero-based index into the per-preset data points;
                    // a value at or beyond their count leaves the text and summary cleared.
                    var ADLParameters = adlData.Parameters;

                    // Data for the barchart
                    SetBarChartDataContext(barChartADLParameterID, barChart, activeProduct, adlData);

                    // Data for the side summary

                    // Update the average volume adjustment control
                    if (ADLParameters.ContainsKey("ADLMeanVolumeControlLevelPerPreset") && ADLParameters["ADLMeanVolumeControlLevelPerPreset"].ADLDataPoints.Count > ProgramIndex)
                        textControl.Text = string.Format(textFormatString.StringValue, ADLParameters["ADLMeanVolumeControlLevelPerPreset"].ADLDataPoints[ProgramIndex].YValue.ToString());
                    
                    // Update the data for the side summary
                    if (ADLParameters.ContainsKey("ADLUseTimePerPreset") && ADLParameters["ADLUseTimePerPreset"].ADLDataPoints.Count > ProgramIndex)
                        summary.DataContext = ADLParameters["ADLUseTimePerPreset"].ADLDataPoints[ProgramIndex];
                }
            }
        }

        private void SetBarChartDataContext(string barChartADLParameterID, BarChart barChart, ActiveProduct ap, ADLData adlData)
        {
            // The old chart data is dropped before the lookup so that, if no parameter is found,
            // the chart does not keep the previous program's histogram.
            if (barChart.ADLDataPoints != null)
            {
                barChart.DataContext = null;
            }
            var ADLParameter = adlData.GetADLParameter(barChartADLParameterID, ap.ProductStore.ClassifierHandles);
            if (ADLParameter != null)
            {
                int maxYValue = ADLParameter.ADLDataPoints.Max(dp => dp.YValue);
                int yTicks = ADLParameter.YTicks;
                // Rounds the axis top down to a tick multiple, then adds two ticks, so the highest
                // bar always has more than one and at most two ticks of headroom. With a maximum
                // of 17 and ticks of 5: 17 / 5 = 3, (3 + 2) * 5 = 25.
                ADLParameter.YMax = (maxYValue / yTicks + 2) * yTicks;
                barChart.DataContext = ADLParameter;
            }
        }

        /// <summary>
        /// Called when the closing button is clicked.
        /// </summary>
        private void CloseClicked(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
