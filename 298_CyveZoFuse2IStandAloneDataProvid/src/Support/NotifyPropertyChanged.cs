using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace CyveZo.Fuse2.IStandAloneDataProvider.Support
{
    /// <summary>
    /// Base of the stand-alone data models: raises PropertyChanged when a setter changes a value.
    /// </summary>
    public abstract class NotifyPropertyChanged : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = "")
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }
}
