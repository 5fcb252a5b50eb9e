namespace CyveZo.Fuse.DeviceManager.UI
{
    using System.Windows;
    using CyveZo.Fuse.DeviceManager.UI.Common;
    using CyveZo.Fuse.UI.CustomControls;
    using CyveZo.Fuse.UI.Support;

    /// <summary>
    /// Holds the state data for the save process.
    /// Provides a display for the progress in the save process. 
    /// </summary>
    public class SaveProgress : DependencyObject
    {
        /// <summary>
        /// Identifies the <see cref="DatabaseState"/> dependency property. 
        /// </summary>
        public static readonly DependencyProperty DatabaseStateProperty = DependencyProperty.Register("DatabaseState", typeof(ConnectionProgressStates), typeof(SaveProgress));

        /// <summary>
        /// Identifies the <see cref="InstrumentState"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty InstrumentStateProperty = DependencyProperty.Register("InstrumentState", typeof(ConnectionProgressStates), typeof(SaveProgress));

        /// <summary>
        /// Gets or sets the state of the connection to the database process.
        /// </summary>
        public ConnectionProgressStates DatabaseState
        {
            // Both states are dependency properties so a view can bind to them and refresh as the
            // save moves on; registered without metadata, each starts at the enum's default value.
            get
            {
                return (ConnectionProgressStates)this.GetValue(DatabaseStateProperty);
            }

            // Goes through SetValue rather than a field so bound views are notified of the change.
            set
            {
                this.SetValue(DatabaseStateProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the state of the connection to the hearing instrument process. 
        /// </summary>
        public ConnectionProgressStates InstrumentState
        {
            get
            {
                return (ConnectionProgressStates)this.GetValue(InstrumentStateProperty);
            }

            // As with DatabaseState, the value lives in the dependency property store; this setter
            // only forwards to SetValue.
            set
            {
                this.SetValue(InstrumentStateProperty, value);
            }
        }
    }
}
