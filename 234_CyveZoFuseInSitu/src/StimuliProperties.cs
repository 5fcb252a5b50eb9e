/*
 * Five small bindable holders, each storing one value and raising PropertyChanged from every
 * property setter so a WPF view bound to them refreshes. ToneDuration and ToneType pair an
 * ObjectName display name with a value, while ToneFrequency and ToneIntensity use a string name
 * that starts empty. The values are doubles, except in ToneType, which holds an InSituToneMode.
 * ProgressTimerCell instead carries a DataTemplate. Each setter stores first and then notifies,
 * with no equality check, so assigning an unchanged value still raises the event.
 */
using System.ComponentModel;
using System.Windows;
using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.InSitu
{
    public class ToneDuration : INotifyPropertyChanged
    {
        /// <summary>
        /// One args object is built per class and reused for every notification, so setters
        /// allocate nothing; the string must match the property name exactly or bound views will
        /// not refresh.
        /// </summary>
        private static readonly PropertyChangedEventArgs _DisplayNameEventArgs =
            new PropertyChangedEventArgs("DisplayName");

        private static readonly PropertyChangedEventArgs _ValueEventArgs = new PropertyChangedEventArgs("Value");

        /// <summary>
        /// Left at the default for ObjectName until DisplayName is assigned, unlike the string
        /// names in ToneFrequency and ToneIntensity, which start empty.
        /// </summary>
        private ObjectName _DisplayName;

        private double _Value;

        public ObjectName DisplayName
        {
            get { return _DisplayName; }
            set
            {
                // The field is stored before notifying so that a handler reading DisplayName
                // during the event already sees the new value.
                _DisplayName = value;
                OnPropertyChanged(_DisplayNameEventArgs);
            }
        }

        public double Value
        {
            get { return _Value; }
            set
            {
                // No range or equality check: any double, including zero, negative or NaN, is
                // stored and reported.
                _Value = value;
                OnPropertyChanged(_ValueEventArgs);
            }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            // With no subscribers the event field is null, and invoking it would throw
            // NullReferenceException, so the call is skipped.
            if (PropertyChanged != null)
                PropertyChanged(this, eventArgs);
        }

        #endregion
    }

    public class ToneFrequency : INotifyPropertyChanged
    {
        private static readonly PropertyChangedEventArgs _DisplayNameEventArgs =
            new PropertyChangedEventArgs("DisplayName");

        private static readonly PropertyChangedEventArgs _ValueEventArgs = new PropertyChangedEventArgs("Value");

        /// <summary>
        /// Initialised to string.Empty so readers and bindings see an empty name rather than null
        /// before the first assignment.
        /// </summary>
        private string _DisplayName = string.Empty;

        private double _Value;

        public string DisplayName
        {
            get { return _DisplayName; }
            set
            {
                _DisplayName = value;
                OnPropertyChanged(_DisplayNameEventArgs);
            }
        }

        public double Value
        {
            get { return _Value; }
            set
            {
                // Same store-then-notify order as DisplayName; reassigning an equal frequency
                // still raises a Value change.
                _Value = value;
                OnPropertyChanged(_ValueEventArgs);
            }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, eventArgs);
        }

        #endregion
    }

    public class ToneIntensity : INotifyPropertyChanged
    {
        private static readonly PropertyChangedEventArgs _DisplayNameEventArgs =
            new PropertyChangedEventArgs("DisplayName");

        private static readonly PropertyChangedEventArgs _ValueEventArgs = new PropertyChangedEventArgs("Value");

        /// <summary>
        /// Starts empty for the same reason as the frequency name, so a bound label shows nothing
        /// rather than null.
        /// </summary>
        private string _DisplayName = string.Empty;

        private double _Value;

        public string DisplayName
        {
            get { return _DisplayName; }
            set
            {
                _DisplayName = value;
                OnPropertyChanged(_DisplayNameEventArgs);
            }
        }

        public double Value
        {
            get { return _Value; }
            set
            {
                // Accepts any double unchecked, so callers must keep intensities within whatever
                // range the consumer expects.
                _Value = value;
                OnPropertyChanged(_ValueEventArgs);
            }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, eventArgs);
        }

        #endregion
    }

    public class ToneType : INotifyPropertyChanged
    {
        private static readonly PropertyChangedEventArgs _DisplayNameEventArgs =
            new PropertyChangedEventArgs("DisplayName");

        private static readonly PropertyChangedEventArgs _ValueEventArgs = new PropertyChangedEventArgs("Value");

        private ObjectName _DisplayName;

        /// <summary>
        /// Holds the enum's zero value until Value is first set.
        /// </summary>
        private InSituToneMode _Value;

        public ObjectName DisplayName
        {
            get { return _DisplayName; }
            set
            {
                _DisplayName = value;
                OnPropertyChanged(_DisplayNameEventArgs);
            }
        }

        public InSituToneMode Value
        {
            get { return _Value; }
            set
            {
                // Any InSituToneMode value, including one cast from an undefined integer, is
                // stored and announced unchanged.
                _Value = value;
                OnPropertyChanged(_ValueEventArgs);
            }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, eventArgs);
        }

        #endregion
    }

    public class ProgressTimerCell : INotifyPropertyChanged
    {
        private static readonly PropertyChangedEventArgs _DataTemplateEventArgs =
            new PropertyChangedEventArgs("DataTemplate");

        /// <summary>
        /// Null until assigned, so a view bound to DataTemplate receives no template before the
        /// first set.
        /// </summary>
        private DataTemplate _DataTemplate;

        public DataTemplate DataTemplate
        {
            get { return _DataTemplate; }
            set
            {
                // Every assignment raises the notification, even when the same template instance
                // is assigned again.
                _DataTemplate = value;
                OnPropertyChanged(_DataTemplateEventArgs);
            }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, eventArgs);
        }

        #endregion
    }
}
