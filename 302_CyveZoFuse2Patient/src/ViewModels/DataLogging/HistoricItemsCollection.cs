using System.Collections.ObjectModel;
using System.Globalization;
using CyveZo.Fuse2.RemoteFineTuning;
using Prism.Mvvm;

namespace CyveZo.Fuse2.Patient.ViewModels.DataLogging
{
    /// <summary>
    /// Class that represents the adl data for a particular reading date
    /// </summary>
    public class HistoricItem : BindableBase
    {
        public HistoricItem(ADLData data, string label = null)
        {
            ADLData = data;
            IsCurrentData = !string.IsNullOrEmpty(label);
            if (IsCurrentData)
            {
                Label = label;
            }
            else
            {
                UpdateLabel();
            }
        }

        internal bool IsCurrentData { get; set; }

        #region Label
        private string _Label;
        public string Label
        {
            get { return _Label; }
            set { SetProperty(ref _Label, value); }
        }
        #endregion

        #region ADLData
        private ADLData _ADLData;
        public ADLData ADLData
        {
            get { return _ADLData; }
            private set { SetProperty(ref _ADLData, value); }
        }
        #endregion

        internal void UpdateLabel()
        {
            // The current data keeps its given label. Other readings show the received date as a
            // local short date, for example 03/14/2024 under en-US, so labels follow culture
            // changes when refreshed.
            if(!IsCurrentData)
                Label = ADLData?.ReceivedDate.LocalDateTime.ToString(CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern, CultureInfo.CurrentCulture);
        }
    }

    /// <summary>
    /// Collection class that represents the differet ADL data readings
    /// </summary>
    public class HistoricItemsCollection : ObservableCollection<HistoricItem>
    {
        /// <summary>
        /// Updates all the labels using the supplied string as label for the current data
        /// </summary>
        /// <param name="currentLabel"></param>
        public void UpdateLabels(string currentLabel)
        {
            foreach (var item in this)
            {
                if (item.IsCurrentData)
                {
                    item.Label = currentLabel;
                }
                else
                {
                    item.UpdateLabel();
                }
            }
        }
    }
}
