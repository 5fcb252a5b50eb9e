// usage of this class for notifyproperty: http://msdn.microsoft.com/en-us/library/bb613546.aspx
namespace CyveZo.Fuse2.Controls.Consent
{
    /// <summary>
    /// Class used to provide INotifyPropertyChanged functionality
    /// </summary>
    class NotifyPropertyChanged : System.ComponentModel.INotifyPropertyChanged
    {
        #region Event

        /// <summary>
        /// Raised by OnPropertyChanged for any class deriving from this one.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Eventinvocator for Properties

        /// <summary>
        /// Derived setters call this with no argument, and CallerMemberName supplies the property
        /// name.
        /// </summary>
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            // Without subscribers the event is null, and this check skips raising it in that case.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}
