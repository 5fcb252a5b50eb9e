/*
 * Lets the user choose a communication device preference, and turns that choice off while either
 * active product in the session is faulted. The constructor takes the preference from the session
 * and makes the control itself the data context of mainStack. OnLoaded applies DefaultCommDevice
 * as the User default and subscribes to session and product events, and each of those events leads
 * to EvaluateCanChangeDevice, which sets CanChangeDevice. A selection change records the newly
 * picked item as the User default. OnUnloaded detaches the handlers so the session singleton no
 * longer refers to the control.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

namespace CyveZo.Fuse.UI.CustomControls
{
	using Fuse.Config;
    using Fuse.Common;
    using Fuse.DomainSupport;
    using Fuse.UI.Support;
    using Fuse.Domain;

    /// <summary>
	/// Interaction logic for ConnectUsing.xaml
	/// </summary>
	public partial class ConnectUsing
	{
        /// <summary>
        /// The default label text is looked up once, when the static field is initialised, and
        /// every instance shares it.
        /// </summary>
        public static readonly DependencyProperty LabelProperty = DependencyProperty.Register("Label", typeof(ObjectName), typeof(ConnectUsing), new PropertyMetadata(ConfigMan.Instance.StrServiceManager.GetString(LocalStrings.ConnectUsingHeader)));

        
        /// <summary>
        /// Registered without metadata, so it reads false until EvaluateCanChangeDevice first runs.
        /// </summary>
        public static readonly DependencyProperty CanChangeDeviceProperty = DependencyProperty.Register("CanChangeDevice", typeof(Boolean), typeof(ConnectUsing));

        public static readonly DependencyProperty DefaultCommDeviceProperty = DependencyProperty.Register("DefaultCommDevice", typeof(String), typeof(ConnectUsing));

        public ConnectUsing()
        {
            // The LocalStrings keys are registered under "ConnectUsing" before the XAML is loaded
            // by InitializeComponent.
            UIStringHelper.Instance.AddStrings("ConnectUsing", typeof(LocalStrings));
            // The preference is fetched before InitializeComponent, so bindings find it in place
            // once the data context is set below.
            this.CommDevicePreference = Session.Instance.GetCommDevicePreference();
            this.InitializeComponent();
            this.mainStack.DataContext = this;
            // Unloaded removes the subscriptions made in OnLoaded and OnProductActivated; without
            // it the session singleton would keep this control alive and keep calling it.
            this.Unloaded += new RoutedEventHandler(this.OnUnloaded);
        }

        public ObjectName Label
        {
            get { return GetValue(LabelProperty) as ObjectName; }
            set { SetValue(LabelProperty, value); }
        }

        public bool CanChangeDevice
        {
            get { return (bool)GetValue(CanChangeDeviceProperty); }
            set { SetValue(CanChangeDeviceProperty, value); }
        }

        public String DefaultCommDevice
        {
            get { return GetValue(DefaultCommDeviceProperty) as String; }
            set { SetValue(DefaultCommDeviceProperty, value); }
        }

        public PreferenceEnum CommDevicePreference { get; private set; }
        
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (!String.IsNullOrEmpty(this.DefaultCommDevice))
            {
                // DefaultCommDevice is matched by substring: the first preference value whose ID
                // is contained in the string is selected.
                this.CommDevicePreference.Value = this.CommDevicePreference.Values.Find(p => this.DefaultCommDevice.Contains(p.ID));
                if (!this.CommDevicePreference.DefaultValues.Keys.Contains(SourcePreference.User))
                {
                    // The chosen value is also stored as the User default, added or overwritten
                    // depending on whether the key already exists.
                    this.CommDevicePreference.DefaultValues.Add(SourcePreference.User, this.CommDevicePreference.Value);
                }
                else
                {
                    this.CommDevicePreference.DefaultValues[SourcePreference.User] = this.CommDevicePreference.Value;
                }
            }
            if (Session.Instance.LeftProductActivated)
            {
                // Removing before adding keeps exactly one subscription when the control is loaded
                // more than once, since removing a handler that is not attached does nothing.
                Session.Instance.ActiveProductLeft.PropertyChanged -= new PropertyChangedEventHandler(this.OnActiveProductPropertyChanged);
                Session.Instance.ActiveProductLeft.PropertyChanged += new PropertyChangedEventHandler(this.OnActiveProductPropertyChanged);
            }
            if (Session.Instance.RightProductActivated)
            {
                Session.Instance.ActiveProductRight.PropertyChanged -= new PropertyChangedEventHandler(this.OnActiveProductPropertyChanged);
                Session.Instance.ActiveProductRight.PropertyChanged += new PropertyChangedEventHandler(this.OnActiveProductPropertyChanged);
            }
            Session.Instance.ProductActivated -= new EventHandler(this.OnProductActivated);
            Session.Instance.ProductActivated += new EventHandler(this.OnProductActivated);
            this.EvaluateCanChangeDevice();
        }

        private void OnProductActivated(object sender, EventArgs e)
        {
            // A newly activated product may already be faulted, so the state is re-checked and the
            // handler is attached to whichever sides are now active.
            this.EvaluateCanChangeDevice();
            if (Session.Instance.LeftProductActivated)
            {
                Session.Instance.ActiveProductLeft.PropertyChanged -= new PropertyChangedEventHandler(this.OnActiveProductPropertyChanged);
                Session.Instance.ActiveProductLeft.PropertyChanged += new PropertyChangedEventHandler(this.OnActiveProductPropertyChanged);
            }
            if (Session.Instance.RightProductActivated)
            {
                Session.Instance.ActiveProductRight.PropertyChanged -= new PropertyChangedEventHandler(this.OnActiveProductPropertyChanged);
                Session.Instance.ActiveProductRight.PropertyChanged += new PropertyChangedEventHandler(this.OnActiveProductPropertyChanged);
            }
        }

        private void OnActiveProductPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only State changes affect the result of EvaluateCanChangeDevice, so other property
            // notifications are ignored.
            if (e.PropertyName == "State")
            {
                this.EvaluateCanChangeDevice();
            }
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Only the sides activated at unload time are detached.
            if (Session.Instance.LeftProductActivated)
            {
                Session.Instance.ActiveProductLeft.PropertyChanged -= new PropertyChangedEventHandler(this.OnActiveProductPropertyChanged);
            }
            if (Session.Instance.RightProductActivated)
            {
                Session.Instance.ActiveProductRight.PropertyChanged -= new PropertyChangedEventHandler(this.OnActiveProductPropertyChanged);
            }
            Session.Instance.ProductActivated -= new EventHandler(this.OnProductActivated);
        }

        private void OnCommDeviceSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The initial fill of the selection has no removed item, so it is skipped. The update
            // also runs only when Value differs from the item that was removed.
            if (e.RemovedItems.Count > 0 && this.CommDevicePreference.Value != e.RemovedItems[0] as PreferenceValue)
            {
                if (!this.CommDevicePreference.DefaultValues.Keys.Contains(SourcePreference.User))
                {
                    this.CommDevicePreference.DefaultValues.Add(SourcePreference.User, e.AddedItems[0]);
                }
                else
                {
                    this.CommDevicePreference.DefaultValues[SourcePreference.User] = e.AddedItems[0];
                }
            }
        }

        private void EvaluateCanChangeDevice()
        {
            // The left side is checked first and the right side only if the left is not faulted.
            // For example, left active and faulted gives false, and left healthy with right
            // faulted also gives false.
            if (Session.Instance.LeftProductActivated && (Session.Instance.ActiveProductLeft.State == ActiveProductState.Faulted))
            {
                this.CanChangeDevice = false;
            }
            else if (Session.Instance.RightProductActivated && (Session.Instance.ActiveProductRight.State == ActiveProductState.Faulted))
            {
                this.CanChangeDevice = false;
            }
            else
            {
                // This is reached when no activated side is faulted, including when neither side
                // is activated.
                this.CanChangeDevice = true;
            }
        }

        private static class LocalStrings
        {
            /// <summary>
            /// Used as the lookup key for the default Label text.
            /// </summary>
            public const string ConnectUsingHeader = "3779";

            public const string ReconnectUsingHeader = "5296";
        }
    }
}
