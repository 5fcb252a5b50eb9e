/*
 * A WPF view model that lists the configurations a device's product can be converted to, picks a
 * default entry, and passes the selected target product to the connection state machine for image
 * display. Initialize fills ConfigurationTypes with the current product followed by cloned
 * conversions that pass a display-mode filter. It marks each entry as current, recommended or
 * none, then sets the title, subtitle and warning state. Setting SelectedConfigurationIndex fires
 * a change callback that runs UpdateReconfigureProduct. Each selection clears the dome animation
 * Uri and restarts a one-shot DispatcherTimer, whose tick restores the animation path from the
 * original product after a delay the session can configure. String resources come from the
 * run-time ID table or, in the designer, from literal names and sample options.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DeviceManager.UI.Common;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.DomainSupport;

namespace CyveZo.Fuse.DeviceManager.UI.ViewModels
{
    /// <summary>
    /// Bindable state lives in dependency properties; PropertyChanged is raised separately, and
    /// only for the two fitting range names after a selection change.
    /// </summary>
    public class ConnectionReconfigureViewModel : ConnectionBaseViewModel, System.ComponentModel.INotifyPropertyChanged
    {
        public static readonly DependencyProperty DomeAnimationFullFileNameProperty = DependencyProperty.Register("DomeAnimationFullFileName", typeof(Uri), typeof(ConnectionReconfigureViewModel));
        /// <summary>
        /// Defaults to Warning until Initialize chooses a state for the product.
        /// </summary>
        public static readonly DependencyProperty ConfigurationStateProperty = DependencyProperty.Register("ConfigurationState", typeof(ConnectionProgressStates), typeof(ConnectionReconfigureViewModel), new PropertyMetadata(ConnectionProgressStates.Warning));
        public static readonly DependencyProperty ConfigurationTypesProperty = DependencyProperty.Register("ConfigurationTypes", typeof(ObservableCollection<ProductConversion>), typeof(ConnectionReconfigureViewModel));
        /// <summary>
        /// The change callback runs only when the stored value actually changes, which is why
        /// Initialize checks the current index before assigning it.
        /// </summary>
        public static readonly DependencyProperty SelectedConfigurationIndexProperty = DependencyProperty.Register("SelectedConfigurationIndex", typeof(int), typeof(ConnectionReconfigureViewModel), new PropertyMetadata(OnSelectedConfigurationIndexChanged));
        public static readonly DependencyProperty ConfigurationTitleProperty = DependencyProperty.Register("ConfigurationTitle", typeof(ObjectName), typeof(ConnectionReconfigureViewModel));
        public static readonly DependencyProperty ConfigurationSubTitleProperty = DependencyProperty.Register("ConfigurationSubTitle", typeof(ObjectName), typeof(ConnectionReconfigureViewModel));
        public static readonly DependencyProperty ShowFittingRangeProperty = DependencyProperty.Register("ShowFittingRange", typeof(bool), typeof(ConnectionReconfigureViewModel));

        /// <summary>
        /// Registered through AddStrings outside design mode; Initialize passes these values to
        /// GetString to build titles and subtitles.
        /// </summary>
        internal static class RunTimeStringIDs
        {
            public static readonly string Reconfigure = "7582";
            public static readonly string Mismatch = "7583";
            public static readonly string BasedOnAudiogram = "7584";
            public static readonly string ConfigurationInformation = "7585";
            public static readonly string Current = "7586";
            public static readonly string Noah = "7587";
            public static readonly string Recommended = "7588";
            public static readonly string Option1 = "7589";
            public static readonly string Option2 = "7590";
            public static readonly string Option3 = "7591";
            public static readonly string Option4 = "7592";

            public static readonly string ConfigOptions = "4017";//"Configuration Options";
            public static readonly string NoDataAvailable = "6933";//"No Data Available";
        }
        /// <summary>
        /// Registered instead of the run-time IDs when IsInDesignMode is true; each pair holds a
        /// key and a ready ObjectName with id -1, so the designer needs no string service.
        /// </summary>
        internal static class DesignTimeStringIDs
        {
            public static readonly Tuple<string, ObjectName> Reconfigure = new Tuple<string, ObjectName>("Reconfigure", new ObjectName(-1, "Reconfiguration Recommended"));
            public static readonly Tuple<string, ObjectName> Mismatch = new Tuple<string, ObjectName>("Mismatch", new ObjectName(-1, "Configuration Mismatch"));
            public static readonly Tuple<string, ObjectName> BasedOnAudiogram = new Tuple<string, ObjectName>("BasedOnAudiogram", new ObjectName(-1, "(Based on Audiogram)"));
            public static readonly Tuple<string, ObjectName> ConfigurationInformation = new Tuple<string, ObjectName>("ConfigurationInformation", new ObjectName(-1, "Reconfiguration will recalculate all gains, x, y, and z."));
            public static readonly Tuple<string, ObjectName> Current = new Tuple<string, ObjectName>("Current", new ObjectName(-1, "(Current)"));
            public static readonly Tuple<string, ObjectName> Noah = new Tuple<string, ObjectName>("Noah", new ObjectName(-1, "(Noah)"));
            public static readonly Tuple<string, ObjectName> Recommended = new Tuple<string, ObjectName>("Recommended", new ObjectName(-1, "(Recommended)"));

            public static readonly Tuple<string, ObjectName> ConfigOptions = new Tuple<string, ObjectName>("ConfigurationOptions", new ObjectName(-1, "(Configuration Options)"));
            public static readonly Tuple<string, ObjectName> NoDataAvailable = new Tuple<string, ObjectName>("NoDataAvailable", new ObjectName(-1, "No Data Available"));

            public static readonly Tuple<string, ObjectName> Option1 = new Tuple<string, ObjectName>("Option1", new ObjectName(-1, "Option 1"));
            public static readonly Tuple<string, ObjectName> Option2 = new Tuple<string, ObjectName>("Option2", new ObjectName(-1, "Option 2"));
            public static readonly Tuple<string, ObjectName> Option3 = new Tuple<string, ObjectName>("Option3", new ObjectName(-1, "Option 3"));
            public static readonly Tuple<string, ObjectName> Option4 = new Tuple<string, ObjectName>("Option4", new ObjectName(-1, "Option 4"));


        }


        /// <summary>
        /// Fallback interval used when the session has no integer DefaultDelayAnimation preference.
        /// </summary>
        private const int DEFAULT_DELAY = 3; // in seconds

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Null when built through the parameterless constructor; IsNordicMarket tolerates that,
        /// but Initialize and the timer setup call it directly.
        /// </summary>
        private readonly ISession _Session;
        /// <summary>
        /// _Side and CurrentProduct are set by Initialize and later read by the selection callback,
        /// the timer tick and GetOriginalProduct.
        /// </summary>
        private EarSide _Side;
        private Product CurrentProduct;
        private DispatcherTimer _AnimationTimer;

        public bool IsNordicMarket
        {
            get
            {
                // Evaluates to false when there is no session.
                return _Session?.IsNordicMarket ?? false;
            }
        }

        public Uri DomeAnimationFullFileName
        {
            get { return (Uri)GetValue(DomeAnimationFullFileNameProperty); }
            set { SetValue(DomeAnimationFullFileNameProperty, value); }
        }

        public ConnectionProgressStates ConfigurationState
        {
            get { return (ConnectionProgressStates)GetValue(ConfigurationStateProperty); }
            set { SetValue(ConfigurationStateProperty, value); }
        }

        public ObservableCollection<ProductConversion> ConfigurationTypes
        {
            get { return (ObservableCollection<ProductConversion>)GetValue(ConfigurationTypesProperty); }
            set { SetValue(ConfigurationTypesProperty, value); }
        }

        public int SelectedConfigurationIndex
        {
            get { return (int)GetValue(SelectedConfigurationIndexProperty); }
            set { SetValue(SelectedConfigurationIndexProperty, value); }
        }
        /// <summary>
        /// Forwards to the instance, so any index change, whether from a binding or from
        /// Initialize, re-targets the image display and restarts the animation delay.
        /// </summary>
        private static void OnSelectedConfigurationIndexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d != null && d is ConnectionReconfigureViewModel)
            {
                ((ConnectionReconfigureViewModel)d).UpdateReconfigureProduct();
            }
        }

        public ObjectName ConfigurationTitle
        {
            get { return (ObjectName)GetValue(ConfigurationTitleProperty); }
            set { SetValue(ConfigurationTitleProperty, value); }
        }


        public ObjectName ConfigurationSubTitle
        {
            get { return (ObjectName)GetValue(ConfigurationSubTitleProperty); }
            set { SetValue(ConfigurationSubTitleProperty, value); }
        }
        public bool ShowFittingRange
        {
            get { return (bool)GetValue(ShowFittingRangeProperty); }
            set { SetValue(ShowFittingRangeProperty, value); }
        }
        /// <summary>
        /// Passes null for the session, string service and state machine, leaving design mode as
        /// the only path that does not depend on them.
        /// </summary>
        public ConnectionReconfigureViewModel() : this(null, null, null)
        { }

        public ConnectionReconfigureViewModel(ISession session, IStringServiceManager stringService, ConnectionStateMachine.StateMachine connectionStateMachine) : base(stringService, connectionStateMachine)
        {
            _Session = session;
            if (IsInDesignMode)
            {
                InitializeDesignFields();
            }
            else
            {
                InitializeRunTimeFields();
            }
        }
        private void InitializeRunTimeFields()
        {
            AddStrings(typeof(RunTimeStringIDs));

            // Starts empty; Initialize clears and refills it for each product.
            ConfigurationTypes = new ObservableCollection<ProductConversion>();
        }

        private void InitializeDesignFields()
        {
            AddStrings(typeof(DesignTimeStringIDs));

            ConfigurationState = ConnectionProgressStates.Warning;


            // Four sample entries whose target products are named after their option labels.
            ConfigurationTypes = new ObservableCollection<ProductConversion>();
            ProductConversion conversion = new ProductConversion();
            conversion.Name = DesignTimeStringIDs.Option1.Item2;
            conversion.Target = new Product(conversion.Name.ToString());
            ConfigurationTypes.Add(conversion);

            conversion = new ProductConversion();
            conversion.Name = DesignTimeStringIDs.Option2.Item2;
            conversion.Target = new Product(conversion.Name.ToString());
            ConfigurationTypes.Add(conversion);

            conversion = new ProductConversion();
            conversion.Name = DesignTimeStringIDs.Option3.Item2;
            conversion.Target = new Product(conversion.Name.ToString());
            ConfigurationTypes.Add(conversion);

            conversion = new ProductConversion();
            conversion.Name = DesignTimeStringIDs.Option4.Item2;
            conversion.Target = new Product(conversion.Name.ToString());
            ConfigurationTypes.Add(conversion);

            // Selects the third sample entry so the designer shows a highlighted row.
            SelectedConfigurationIndex = 2;
            ConfigurationTitle = DesignTimeStringIDs.Mismatch.Item2;
        }


        /// <summary>
        /// With no desired conversion, the default selection stays at index 0.
        /// </summary>
        internal void Initialize(EarSide side, Product product)
        {
            Initialize(side, product, null);
        }

        ///<summary>
        ///support for default conversion
        ///</summary>
        internal void Initialize(EarSide side, Product product, ProductConversion desiredConversion)
        {
            // A null product returns early and leaves the previous list, selection and titles
            // untouched.
            if (product == null)
            {
                return;
            }
            CurrentProduct = product;

            _Side = side;

            // Position in ConfigurationTypes of the next clone; it starts at 1 because position 0
            // holds the current product. Filtered-out conversions do not advance it. For example,
            // with conversions A, B and C all passing the filter and B desired, the list is
            // [current, A, B, C] and the default index is 2.
            int index = 1;
            int defautSelectionIndex = 0; // 0 is current config only
            ConfigurationTypes.Clear();
            ProductConversion currentConversion = new ProductConversion();
            currentConversion.Target = product;
            currentConversion.Name = GetProductName(product);
            currentConversion.ReconfigureState = ReconfigureStates.Current;
            // Shows the original product first; UpdateReconfigureProduct later replaces it with
            // the selected entry's target.
            StateMachine.SetProductsForImageDisplay(side, product);
            // When the product has no conversions the list stays empty, so the default index 0 is
            // out of range and GetReconfigureProduct yields null.
            if (product.Conversions.Count > 0)
            {
                ConfigurationTypes.Add(currentConversion);
            }
            string recommendedReconfiguration = _Session.GetRecommendedReconfiguration(side, product);
            // Mismatch mode means the session already has an active product on this side. In that
            // case, states are computed against that product and the recommendation string is
            // ignored.
            bool mismatchMode = _Session.GetActiveProduct(side) != null;
            bool recommendedFound = false;
            // A conversion is kept only when its target exists and either has the same display
            // mode as the current product or is Visible.
            foreach (ProductConversion conversion in product.Conversions)
            {
                // 0 or 1 for all or client only match
                if (conversion.Target != null && currentConversion.Target != null &&
                    (conversion.Target.DisplayMode == currentConversion.Target.DisplayMode || conversion.Target.DisplayMode == ProductSelectionDisplayMode.Visible))
                {
                    // Name and ReconfigureState are assigned on the Clone() result rather than on
                    // the entry held in product.Conversions.
                    ProductConversion clone = conversion.Clone() as ProductConversion;
                    if (clone != null)
                    {
                        clone.Name = GetProductName(clone.Target);
                        if (mismatchMode)
                        {
                            // Only an entry whose ProductID equals the active product's ProductID
                            // becomes Current; all others are None.
                            clone.ReconfigureState = GetReconfigureState(side, clone.Target.ProductID);
                        }
                        else if (!string.IsNullOrEmpty(recommendedReconfiguration))
                        {
                            // Matching compares each target's DefaultDeviceCalibrationValue to the
                            // recommended string, so several entries can be marked Recommended.
                            if (clone.Target.DefaultDeviceCalibrationValue.Equals(recommendedReconfiguration))
                            {
                                recommendedFound = true;
                                clone.ReconfigureState = ReconfigureStates.Recommended;
                            }
                            else
                            {
                                clone.ReconfigureState = ReconfigureStates.None;
                            }
                        }
                        else
                        {
                            clone.ReconfigureState = ReconfigureStates.None;
                        }
                        ConfigurationTypes.Add(clone);
                        // If several kept entries share the desired ProductID, the last one's
                        // position wins. This branch reads desiredConversion.Target without a null
                        // check.
                        if (desiredConversion != null && clone.Target.ProductID.Equals(desiredConversion.Target.ProductID))
                        {
                            defautSelectionIndex = index;
                        }
                        index++;
                    }
                }
            }

            // Reconfiguration mode always shows the options title without a warning. Otherwise,
            // recommendedFound can only be true outside mismatch mode, so mismatch mode always
            // ends on the Mismatch title with a Warning state.
            if (StateMachine.IsReconfigurationMode)
            {
                ConfigurationTitle = GetString(RunTimeStringIDs.ConfigOptions);
                ConfigurationState = ConnectionProgressStates.None;
            }
            else
            {
                if (recommendedFound)
                {
                    ConfigurationTitle = GetString(RunTimeStringIDs.Reconfigure);
                    // Only this branch sets a subtitle; the other branches leave the previously
                    // assigned subtitle in place.
                    ConfigurationSubTitle = GetString(RunTimeStringIDs.BasedOnAudiogram);
                    ConfigurationState = ConnectionProgressStates.None;
                }
                else if (!mismatchMode)
                {
                    ConfigurationTitle = GetString(RunTimeStringIDs.ConfigOptions);
                    ConfigurationState = ConnectionProgressStates.None;
                }
                else
                {
                    ConfigurationTitle = GetString(RunTimeStringIDs.Mismatch);
                    ConfigurationState = ConnectionProgressStates.Warning;
                }

            }
            // The change callback runs only when the value differs, so if the index already
            // equals the default, UpdateReconfigureProduct is called directly instead.
            if (SelectedConfigurationIndex == defautSelectionIndex)
            {
                UpdateReconfigureProduct();
            }
            else
            {
                SelectedConfigurationIndex = defautSelectionIndex; // this handles the default value
            }

        }
        ///<summary>
        /// used to show the default setting first before trying to show the animation
        ///</summary>        
        private void InitializeAnimationTimer()
        {
            // Any running timer is torn down first, so repeated selections restart the delay
            // instead of adding timers.
            DisposeAnimationTimer();

            int secInSessionDefaultDelay = DEFAULT_DELAY;
            Preference delay = _Session.FindPreference("DefaultDelayAnimation");
            if (delay != null && delay.Type == PreferenceDataType.INT)
            {
                // The preference value is converted to whole seconds; for example, a value of 5
                // gives a five-second interval instead of the default three.
                secInSessionDefaultDelay = Convert.ToInt32(delay.Value);

            }
            //create the timer
            _AnimationTimer = new DispatcherTimer();
            // The hours and minutes arguments are zero, so the value counts seconds only.
            _AnimationTimer.Interval = new TimeSpan(0, 0, secInSessionDefaultDelay);
            _AnimationTimer.Tick += new EventHandler(AnimationTimer_Tick);
            _AnimationTimer.Start();
        }
        /// <summary>
        /// Acts as a one-shot: the timer is disposed after the first tick whether or not an
        /// animation path was found. The path always comes from CurrentProduct, the product passed
        /// to Initialize, not from the selected entry.
        /// </summary>
        private void AnimationTimer_Tick(object sender, EventArgs e)
        {
            if (CurrentProduct != null && CurrentProduct.Animations != null && !string.IsNullOrWhiteSpace(CurrentProduct.Animations.DomeAnimationFullFileName))
            {
                // The Uri(string) constructor throws UriFormatException unless the text is an
                // absolute URI or a rooted file path.
                DomeAnimationFullFileName = new Uri(CurrentProduct.Animations.DomeAnimationFullFileName);
            }
            DisposeAnimationTimer();
        }
        /// <summary>
        /// Order matters: the image display receives the selected product, then the animation is
        /// cleared so the plain image shows first, and the timer restores it after the delay.
        /// </summary>
        private void UpdateReconfigureProduct()
        {
            StateMachine.SetProductsForImageDisplay(_Side, GetReconfigureProduct());
            DomeAnimationFullFileName = null;
            InitializeAnimationTimer();
            // These names are raised through INotifyPropertyChanged rather than through a
            // dependency property change, so bindings to them are refreshed by hand here.
            NotifyPropertyChanged("ClosedFittingRangeValues");
            NotifyPropertyChanged("OpenFittingRangeValues");
        }

        /// <summary>
        /// Returns Current only when this side has an active product whose ProductStore.ProductID
        /// equals productID; otherwise it returns None.
        /// </summary>
        private ReconfigureStates GetReconfigureState(EarSide side, string productID)
        {
            ReconfigureStates state = ReconfigureStates.None;
            ActiveProduct activatedProduct = _Session.GetActiveProduct(side);
            // Throws if productID is null, because Equals is called on it directly.
            if (activatedProduct != null && productID.Equals(activatedProduct.ProductStore.ProductID))
            {
                state = ReconfigureStates.Current;
            }
            return state;
        }
        private ObjectName GetProductName(Product product)
        {
            // A non-empty CalibrationStringID selects the localized string; otherwise the raw
            // DefaultDeviceCalibrationValue is wrapped in a new ObjectName.
            return string.IsNullOrEmpty(product.CalibrationStringID) ? new ObjectName() { StringValue = product.DefaultDeviceCalibrationValue } : GetString(product.CalibrationStringID);
        }

        /// <summary>
        /// Returns null when the index is outside the list, for example -1 after a cleared
        /// selection, or 0 on an empty list.
        /// </summary>
        internal Product GetReconfigureProduct()
        {
            Product product = null;
            if (SelectedConfigurationIndex >= 0 && SelectedConfigurationIndex < ConfigurationTypes.Count)
            {
                product = ConfigurationTypes[SelectedConfigurationIndex].Target;
            }
            return product;
        }
        /// <summary>
        /// Returns the product given to Initialize, which stays unchanged whichever entry is
        /// selected.
        /// </summary>
        internal Product GetOriginalProduct()
        {
            return CurrentProduct;
        }
        #region IDisposable Members
        /// <summary>
        /// Declared with new, so it hides rather than overrides the base Dispose; the timer is
        /// stopped only when Dispose is called through a reference of this type.
        /// </summary>
        public new void Dispose()
        {
            DisposeAnimationTimer();
            base.Dispose();
        }
        /// <summary>
        /// Stops the timer, detaches the tick handler and drops the reference; when no timer exists
        /// it does nothing.
        /// </summary>
        private void DisposeAnimationTimer()
        {
            if (_AnimationTimer != null)
            {
                _AnimationTimer.Stop();
                _AnimationTimer.Tick -= AnimationTimer_Tick;
                _AnimationTimer = null;
            }
        }

        #endregion

        #region INotifyPropertyChanged Members
        /// <summary>
        /// Raises PropertyChanged only when at least one handler is attached.
        /// </summary>
        private void NotifyPropertyChanged(string propertyName)
        {
            if (null != PropertyChanged)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
