/*
 * Represents one message box button: the option it reports, its label, whether it is the default,
 * and whether it can be clicked. Only IsEnabled raises PropertyChanged, so a bound view picks up
 * later enable or disable changes but not changes to the other properties.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.UI.Support;
using System;
using System.ComponentModel;

namespace CyveZo.Fuse.UI.CustomControls
{
    public class ButtonWrapper : INotifyPropertyChanged
    {
        public MessageBoxButtonOptions Action { get; set; }
        public ObjectName Name { get; set; }
        public bool IsDefault { get; set; }

        /// <summary>
        /// Buttons start enabled and stay so until something sets this to false.
        /// </summary>
        private bool _IsEnabled = true;
        public bool IsEnabled
        {
            get
            {
                return _IsEnabled;
            }
            set
            {
                _IsEnabled = value;
                RaisePropertyChanged("IsEnabled");
            }
        }

        /// <summary>The PropertyChanged event</summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
