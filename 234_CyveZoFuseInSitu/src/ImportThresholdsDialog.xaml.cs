/*
 * Holds a list of option items and a left and a right selected item, and raises a PropertyChanged
 * event whenever any of the three properties is assigned.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.InSitu
{
    public class ImportThresholdsDialogComboBoxItems : INotifyPropertyChanged
    {
        /// <summary>
        /// The event-args objects are created once and reused on every notification; only the
        /// Values one is private.
        /// </summary>
        private static readonly PropertyChangedEventArgs _ValuesArgs = new PropertyChangedEventArgs("Values");
        public static readonly PropertyChangedEventArgs RightSelectedValueArgs = new PropertyChangedEventArgs("RightSelectedValue");
        public static readonly PropertyChangedEventArgs LeftSelectedValueArgs = new PropertyChangedEventArgs("LeftSelectedValue");
        private ImportThresholdsOptionItem _RightSelectedValue;
        private ImportThresholdsOptionItem _LeftSelectedValue;

        public ObservableList<ImportThresholdsOptionItem> Values
        {
            get { return _Values; }
            set
            {
                // Assigning a new list raises a Values change, but adding to or removing from the
                // current list does not raise one here.
                _Values = value;
                NotifyChange(_ValuesArgs);
            }
        }

        public ImportThresholdsOptionItem RightSelectedValue
        {
            get { return _RightSelectedValue; }
            set
            {
                // Every assignment raises the event, even when the same item is assigned again.
                _RightSelectedValue = value;
                NotifyChange(RightSelectedValueArgs);
            }
        }

        public ImportThresholdsOptionItem LeftSelectedValue
        {
            get { return _LeftSelectedValue; }
            set
            {
                _LeftSelectedValue = value;
                NotifyChange(LeftSelectedValueArgs);
            }
        }

        /// <summary>
        /// Starts as an empty list, so Values is not null until something assigns null.
        /// </summary>
        private ObservableList<ImportThresholdsOptionItem> _Values = new ObservableList<ImportThresholdsOptionItem>();

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyChange(PropertyChangedEventArgs e)
        {
            // With no subscribers the event is null, and the notification is skipped.
            if (PropertyChanged != null)
                PropertyChanged(this, e);
        }
    }
}
