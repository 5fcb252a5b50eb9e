/*
 * Holds the audiogram choices offered in combo boxes, together with the item currently selected
 * for the right ear and for the left ear, and raises PropertyChanged so bound views can refresh.
 * Each setter stores the new value and then raises the event with a cached argument object.
 * Replacing the whole Values list raises "Values", but this class raises nothing when entries
 * inside the list change.
 */
using System.ComponentModel;
using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.InSitu
{
    public class AudiogramSelectionComboBoxItems : INotifyPropertyChanged
    {
        AudiogramSelectionComboBoxItem _RightSelectedValue;
        AudiogramSelectionComboBoxItem _LeftSelectedValue;
        /// <summary>
        /// Starts as an empty list, so Values is non-null unless a caller assigns null.
        /// </summary>
        ObservableList<AudiogramSelectionComboBoxItem> _Values = new ObservableList<AudiogramSelectionComboBoxItem>();

        public ObservableList<AudiogramSelectionComboBoxItem> Values
        {
            get { return _Values; }
            set
            {
                _Values = value;
                this.NotifyChange(_ValuesArgs);
            }
        }

        public AudiogramSelectionComboBoxItem RightSelectedValue
        {
            get { return _RightSelectedValue; }
            set
            {
                // There is no equality check, so assigning the same item again still raises the
                // event; the left setter works the same way.
                _RightSelectedValue = value;
                NotifyChange(RightSelectedValueArgs);
            }
        }

        public AudiogramSelectionComboBoxItem LeftSelectedValue
        {
            get { return _LeftSelectedValue; }
            set
            {
                _LeftSelectedValue = value;
                NotifyChange(LeftSelectedValueArgs);
            }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The event is raised only when at least one handler is attached.
        /// </summary>
        private void NotifyChange(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, e);
            }
        }
        #endregion

        /// <summary>
        /// These cached arguments are shared by every instance, and their strings must match the
        /// property names exactly or bindings will not refresh.
        /// </summary>
        private static readonly PropertyChangedEventArgs _ValuesArgs = new PropertyChangedEventArgs("Values");
        public static readonly PropertyChangedEventArgs LeftSelectedValueArgs = new PropertyChangedEventArgs("LeftSelectedValue");
        public static readonly PropertyChangedEventArgs RightSelectedValueArgs = new PropertyChangedEventArgs("RightSelectedValue");
    }
}
