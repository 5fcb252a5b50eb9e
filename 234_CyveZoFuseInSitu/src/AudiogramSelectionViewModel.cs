/*
 * Backs a WPF dialog where the user picks, for each ear, whether to fit from the conventional or
 * the in-situ air-conduction curve. The constructor validates its services and loads strings. It
 * then runs Initialize, which builds the two-entry option list and fills in the warning text and
 * image, the curves, the show flags and the per-ear enabled state. After that, option changes
 * recompute the show flags and warnings, and session product changes recompute the enabled state.
 * The selection command folds each active ear's choice into InsituWarningDialogResults flags and
 * closes with them, and Dispose detaches both handlers.
 */
namespace CyveZo.Fuse.InSitu
{
    using CyveZo.Fuse.Charting;
    using CyveZo.Fuse.Common;
    using CyveZo.Fuse.Config;
    using CyveZo.Fuse.DeviceManager.UI.ViewModels;
    using CyveZo.Fuse.Domain;
    using CyveZo.Fuse.Domain.Interfaces;
    using CyveZo.Fuse.DomainSupport;
    using CyveZo.Fuse.Library.StringService;
    using CyveZo.Fuse.UI.Support;
    using System;
    using System.ComponentModel;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;

    public class AudiogramSelectionViewModel : BaseViewModel, IDisposable
    {
        #region fields

        /// <summary>
        /// Each dependency property here backs the same-named CLR wrapper below, and its registered
        /// name must match that wrapper for bindings to resolve. The bool flags default to false,
        /// so both ears start disabled, with curves and warnings hidden, until Initialize sets
        /// them.
        /// </summary>
        public static readonly DependencyProperty EnableLeftSideProperty =
            DependencyProperty.Register("EnableLeftSide", typeof(bool), typeof(AudiogramSelectionViewModel), new PropertyMetadata(false));

        public static readonly DependencyProperty EnableRightSideProperty =
            DependencyProperty.Register("EnableRightSide", typeof(bool), typeof(AudiogramSelectionViewModel), new PropertyMetadata(false));

        public static readonly DependencyProperty ShowRightWarningProperty =
            DependencyProperty.Register("ShowRightWarning", typeof(bool), typeof(AudiogramSelectionViewModel), new PropertyMetadata(false));

        public static readonly DependencyProperty ShowLeftWarningProperty =
            DependencyProperty.Register("ShowLeftWarning", typeof(bool), typeof(AudiogramSelectionViewModel), new PropertyMetadata(false));

        public static readonly DependencyProperty ShowConventionalACCurveRightProperty =
            DependencyProperty.Register("ShowConventionalACCurveRight", typeof(bool), typeof(AudiogramSelectionViewModel), new PropertyMetadata(false));

        public static readonly DependencyProperty ShowConventionalACCurveLeftProperty =
            DependencyProperty.Register("ShowConventionalACCurveLeft", typeof(bool), typeof(AudiogramSelectionViewModel), new PropertyMetadata(false));

        public static readonly DependencyProperty ShowInsituACCurveLeftProperty =
            DependencyProperty.Register("ShowInsituACCurveLeft", typeof(bool), typeof(AudiogramSelectionViewModel), new PropertyMetadata(false));

        public static readonly DependencyProperty ShowInsituACCurveRightProperty =
            DependencyProperty.Register("ShowInsituACCurveRight", typeof(bool), typeof(AudiogramSelectionViewModel), new PropertyMetadata(false));

        /// <summary>
        /// Curve properties default to null and stay null for an ear without an audiogram, since
        /// GetCurves assigns them only when one exists.
        /// </summary>
        public static readonly DependencyProperty LeftEarConventionalCurveProperty =
            DependencyProperty.Register("LeftEarConventionalCurve", typeof(SysCurve), typeof(AudiogramSelectionViewModel), new PropertyMetadata(null));

        public static readonly DependencyProperty RightEarConventionalCurveProperty =
            DependencyProperty.Register("RightEarConventionalCurve", typeof(SysCurve), typeof(AudiogramSelectionViewModel), new PropertyMetadata(null));

        public static readonly DependencyProperty LeftEarInsituCurveProperty =
            DependencyProperty.Register("LeftEarInsituCurve", typeof(SysCurve), typeof(AudiogramSelectionViewModel), new PropertyMetadata(null));

        public static readonly DependencyProperty RightEarInsituCurveProperty =
            DependencyProperty.Register("RightEarInsituCurve", typeof(SysCurve), typeof(AudiogramSelectionViewModel), new PropertyMetadata(null));

        /// <summary>
        /// Holds both ears' selections; it is created in InitializeOptionsList and set to null by
        /// Dispose.
        /// </summary>
        public static readonly DependencyProperty OptionsListProperty =
            DependencyProperty.Register("OptionsList", typeof(AudiogramSelectionComboBoxItems), typeof(AudiogramSelectionViewModel), new PropertyMetadata(null));

        /// <summary>
        /// Stays string.Empty until GetWarningMessage fills it from the string service.
        /// </summary>
        public static readonly DependencyProperty WarningMessageProperty =
            DependencyProperty.Register("WarningMessage", typeof(string), typeof(AudiogramSelectionViewModel), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty WarningImageProperty =
            DependencyProperty.Register("WarningImage", typeof(ControlTemplate), typeof(AudiogramSelectionViewModel), new PropertyMetadata(null));

        #endregion fields

        /// <summary>
        /// Supplies the audiograms and active products and raises the change events this object
        /// listens to; Dispose sets it to null.
        /// </summary>
        private ISession _Session;
        private IStringServiceManager _StrSvcMgr;
        /// <summary>
        /// Fallback warning image used when the exclamation resource is not found; it may be null,
        /// as the parameterless constructor passes null.
        /// </summary>
        private ControlTemplate _NoImage;

        /// <summary>
        /// Uses the Session and ConfigMan singletons, with no fallback image and no close command.
        /// </summary>
        public AudiogramSelectionViewModel()
            : this(Session.Instance, ConfigMan.Instance.StrServiceManager, null, null)
        {
        }

        public AudiogramSelectionViewModel(ISession session, IStringServiceManager strSvcMgr, ControlTemplate noImage, DelegateCommand closeCommand)
            : base(strSvcMgr, closeCommand)
        {
            // The base constructor has already received strSvcMgr by the time these checks run.
            if (session == null)
            {
                throw new ArgumentNullException("You must provide an ISession instance.");
            }

            if (strSvcMgr == null)
            {
                throw new ArgumentNullException("You must provide an IStringServiceManager instance.");
            }

            _Session = session;
            _StrSvcMgr = strSvcMgr;
            _NoImage = noImage;
            // InitializeCommands, the string loading and Initialize run in this order; Initialize
            // looks strings up through GetStringFromID, so it comes after the AddStrings call.
            InitializeCommands();

            if (this.IsInDesignMode)
            {
                this.InitializeDesignFields();
            }
            else
            {
                this.InitializeRunTimeFields();
            }

            Initialize();

            // The session handler is attached last, after Initialize has computed the enabled
            // state once; Dispose detaches it again.
            _Session.PropertyChanged += new PropertyChangedEventHandler(Session_PropertyChanged);
        }

        /// <summary>
        /// Set once by InitializeCommands; executing it calls OnAudiogramSelection and ignores the
        /// command parameter.
        /// </summary>
        public DelegateCommand AudiogramSelectionCommand
        {
            get;
            private set;
        }

        #region PublicAndBindingProperties

        /// <summary>
        /// EnableLeftSide and EnableRightSide are recomputed by GetEnabledValues at startup and
        /// whenever the session's active product for either ear changes.
        /// </summary>
        public bool EnableLeftSide
        {
            get { return (bool)GetValue(EnableLeftSideProperty); }
            set { SetValue(EnableLeftSideProperty, value); }
        }

        public bool EnableRightSide
        {
            get { return (bool)GetValue(EnableRightSideProperty); }
            set { SetValue(EnableRightSideProperty, value); }
        }

        /// <summary>
        /// True when that ear's selection differs from what its audiogram currently uses; see
        /// ShowWarningMessages.
        /// </summary>
        public bool ShowRightWarning
        {
            get { return (bool)GetValue(ShowRightWarningProperty); }
            set { SetValue(ShowRightWarningProperty, value); }
        }

        public bool ShowLeftWarning
        {
            get { return (bool)GetValue(ShowLeftWarningProperty); }
            set { SetValue(ShowLeftWarningProperty, value); }
        }

        /// <summary>
        /// Show flags mirror each ear's selected option, so with the two entries
        /// InitializeOptionsList adds, exactly one of an ear's conventional and in-situ flags is
        /// true.
        /// </summary>
        public bool ShowConventionalACCurveRight
        {
            get { return (bool)GetValue(ShowConventionalACCurveRightProperty); }
            set { SetValue(ShowConventionalACCurveRightProperty, value); }
        }

        public bool ShowConventionalACCurveLeft
        {
            get { return (bool)GetValue(ShowConventionalACCurveLeftProperty); }
            set { SetValue(ShowConventionalACCurveLeftProperty, value); }
        }

        public bool ShowInsituACCurveLeft
        {
            get { return (bool)GetValue(ShowInsituACCurveLeftProperty); }
            set { SetValue(ShowInsituACCurveLeftProperty, value); }
        }

        public bool ShowInsituACCurveRight
        {
            get { return (bool)GetValue(ShowInsituACCurveRightProperty); }
            set { SetValue(ShowInsituACCurveRightProperty, value); }
        }

        public SysCurve LeftEarConventionalCurve
        {
            get { return (SysCurve)GetValue(LeftEarConventionalCurveProperty); }
            set { SetValue(LeftEarConventionalCurveProperty, value); }
        }

        public SysCurve RightEarConventionalCurve
        {
            get { return (SysCurve)GetValue(RightEarConventionalCurveProperty); }
            set { SetValue(RightEarConventionalCurveProperty, value); }
        }

        public SysCurve LeftEarInsituCurve
        {
            get { return (SysCurve)GetValue(LeftEarInsituCurveProperty); }
            set { SetValue(LeftEarInsituCurveProperty, value); }
        }

        public SysCurve RightEarInsituCurve
        {
            get { return (SysCurve)GetValue(RightEarInsituCurveProperty); }
            set { SetValue(RightEarInsituCurveProperty, value); }
        }

        public AudiogramSelectionComboBoxItems OptionsList
        {
            get { return (AudiogramSelectionComboBoxItems)GetValue(OptionsListProperty); }
            set { SetValue(OptionsListProperty, value); }
        }

        public string WarningMessage
        {
            get { return (string)GetValue(WarningMessageProperty); }
            set { SetValue(WarningMessageProperty, value); }
        }

        public ControlTemplate WarningImage
        {
            get { return (ControlTemplate)GetValue(WarningImageProperty); }
            set { SetValue(WarningImageProperty, value); }
        }
        #endregion

        #region Methods

        #region CommandCallbacks

        private void InitializeCommands()
        {
            AudiogramSelectionCommand = new DelegateCommand((c) =>
            {
                OnAudiogramSelection();
            });
        }

        private void OnAudiogramSelection()
        {
            // Starts from the empty flag set and ORs in one flag for each ear that has an active
            // product. With both ears active, left on Conventional and right on InSitu, the result
            // is FitLeftUsingConventional | FitRightUsingInsitu; with no active products the value
            // stays 0.
            InsituWarningDialogResults results = 0;

            if (_Session.ActiveProductLeft != null)
            {
                // Any option other than Conventional maps to the in-situ flag.
                results |= (OptionsList.LeftSelectedValue.Option == AudiogramSelectionOptions.Conventional) ? InsituWarningDialogResults.FitLeftUsingConventional : InsituWarningDialogResults.FitLeftUsingInsitu;
            }

            if (_Session.ActiveProductRight != null)
            {
                results |= (OptionsList.RightSelectedValue.Option == AudiogramSelectionOptions.Conventional) ? InsituWarningDialogResults.FitRightUsingConventional : InsituWarningDialogResults.FitRightUsingInsitu;
            }

            // The combined flags are handed to CloseWindow from the base class.
            CloseWindow(results);
        }

        #endregion CommandCallbacks

        #region Initialization

        /// <summary>
        /// Design mode loads the DesignTimeStringIDs table, whose entries carry display text, while
        /// run time loads the numeric ID table.
        /// </summary>
        private void InitializeDesignFields()
        {
            AddStrings(typeof(DesignTimeStringIDs));
        }

        private void InitializeRunTimeFields()
        {
            AddStrings(typeof(RunTimeStringIDs));
        }

        private void Initialize()
        {
            // The option list must exist first, because the warning check and the show flags below
            // read its selected values.
            InitializeOptionsList();

            GetWarningMessage();
            // An ear without an audiogram shows no warning.
            ShowWarningMessages();

            GetCurves();
            GetShowProperties();
            // GetEnabledValues reads curves through Session.Instance, not through the curve
            // properties GetCurves has just set.
            GetEnabledValues();
        }

        #endregion Initialization

        private void GetEnabledValues()
        {
            // An ear is enabled only when it has an active product and both of its curves have
            // data; with a single usable curve there is nothing to choose, so that ear stays
            // disabled.
            EnableLeftSide = (_Session.ActiveProductLeft != null) && HasCurveChoices(EarSide.LEFT_EAR);
            EnableRightSide = (_Session.ActiveProductRight != null) && HasCurveChoices(EarSide.RIGHT_EAR);
        }

        /// <summary>
        /// Accepts only LEFT_EAR or RIGHT_EAR and throws ArgumentException for BOTH_EARS or
        /// NO_EARS. It goes through the static curve getters, which read Session.Instance rather
        /// than the session given to the constructor.
        /// </summary>
        private static bool HasCurveChoices(EarSide side)
        {
            if (EarSide.BOTH_EARS == side || side == EarSide.NO_EARS)
            {
                throw new ArgumentException("This method only works for EarSide.RIGHT_EAR or EarSide.LEFT_EAR.");
            }

            SysCurve conventional = GetConventionalCurve(side);
            SysCurve insitu = GetInSituACCurve(side);
            // Curves are null when the audiogram is missing, which counts as no choice.
            return conventional.HasData() && insitu.HasData();
        }

        /// <summary>
        /// Returns the ear's conventional AC curve from the Session singleton, or null for
        /// BOTH_EARS, NO_EARS or an ear with no audiogram.
        /// </summary>
        public static SysCurve GetConventionalCurve(EarSide side)
        {
            if (side == EarSide.NO_EARS || EarSide.BOTH_EARS == side)
            {
                return null;
            }

            Audiogram audiogram = Session.Instance.Audiograms[side];
            if (audiogram != null)
            {
                return audiogram.GetConventionalACCurve();
            }

            return null;
        }

        /// <summary>
        /// Mirrors GetConventionalCurve for the in-situ AC curve, with the same null cases.
        /// </summary>
        public static SysCurve GetInSituACCurve(EarSide side)
        {
            if (side == EarSide.NO_EARS || EarSide.BOTH_EARS == side)
            {
                return null;
            }

            Audiogram audiogram = Session.Instance.Audiograms[side];
            if (audiogram != null)
            {
                return audiogram.GetInSituACCurve();
            }

            return null;
        }

        private void GetShowProperties()
        {
            // An option matching neither value would leave both flags for that ear false.
            ShowConventionalACCurveLeft = (OptionsList.LeftSelectedValue.Option == AudiogramSelectionOptions.Conventional) ? true : false;
            ShowInsituACCurveLeft = (OptionsList.LeftSelectedValue.Option == AudiogramSelectionOptions.InSitu) ? true : false;

            ShowConventionalACCurveRight = (OptionsList.RightSelectedValue.Option == AudiogramSelectionOptions.Conventional) ? true : false;
            ShowInsituACCurveRight = (OptionsList.RightSelectedValue.Option == AudiogramSelectionOptions.InSitu) ? true : false;
        }

        private void GetCurves()
        {
            //left ear curves
            if (_Session.Audiograms[EarSide.LEFT_EAR] != null)
            {
                // An ear with no audiogram keeps whatever curves it already had, which on the
                // first call is the null default.
                LeftEarConventionalCurve = _Session.Audiograms[EarSide.LEFT_EAR].GetConventionalACCurve();
                LeftEarInsituCurve = _Session.Audiograms[EarSide.LEFT_EAR].GetInSituACCurve();
            }

            //right ear curves
            if (_Session.Audiograms[EarSide.RIGHT_EAR] != null)
            {
                RightEarConventionalCurve = _Session.Audiograms[EarSide.RIGHT_EAR].GetConventionalACCurve();
                RightEarInsituCurve = _Session.Audiograms[EarSide.RIGHT_EAR].GetInSituACCurve();
            }
        }

        private void InitializeOptionsList()
        {
            OptionsList = new AudiogramSelectionComboBoxItems();
            OptionsList.Values.Add(new AudiogramSelectionComboBoxItem(GetStringFromID(RunTimeStringIDs.ConventionalAudiogram), AudiogramSelectionOptions.Conventional));
            OptionsList.Values.Add(new AudiogramSelectionComboBoxItem(GetStringFromID(RunTimeStringIDs.InSituAudiogram), AudiogramSelectionOptions.InSitu));
            // Values[0] is the conventional entry, so both ears start on Conventional. The handler
            // is attached only after these selections, so setting them raises no refresh;
            // Initialize makes those calls itself.
            OptionsList.LeftSelectedValue = OptionsList.Values[0];
            OptionsList.RightSelectedValue = OptionsList.Values[0];
            OptionsList.PropertyChanged += new PropertyChangedEventHandler(OptionsList_PropertyChanged);
        }

        private void GetWarningMessage()
        {
            // GetStringFromID never returns null, so ToString always has an object; a missing ID
            // gives the empty fallback name.
            WarningMessage = GetStringFromID(RunTimeStringIDs.ResetWarning).ToString();
            // TryFindResource returns null when imgExclamation is not found, and the as-cast
            // yields null if it is not a ControlTemplate. Either way _NoImage is used, and it may
            // itself be null.
            WarningImage = Application.Current.TryFindResource("imgExclamation") as ControlTemplate;
            if (WarningImage == null)
            {
                WarningImage = _NoImage;
            }
        }

        /// <summary>
        /// Each ear's warning is on exactly when its audiogram exists and the selection disagrees
        /// with the audiogram's UsingInSituCurves flag, in either direction. For example,
        /// UsingInSituCurves true with Conventional selected gives true, true with InSitu gives
        /// false, and false with InSitu gives true.
        /// </summary>
        private void ShowWarningMessages()
        {
            //show the warning
            //if we are turning off in-situ for the left and we are using in-situ right now...
            if (_Session.Audiograms[EarSide.LEFT_EAR] != null &&
                ((_Session.Audiograms[EarSide.LEFT_EAR].UsingInSituCurves && OptionsList.LeftSelectedValue.Option != AudiogramSelectionOptions.InSitu) ||
                //or if we are turning on in-situ for the left and we are not using in-situ right now...
                (!_Session.Audiograms[EarSide.LEFT_EAR].UsingInSituCurves && OptionsList.LeftSelectedValue.Option == AudiogramSelectionOptions.InSitu)))
            {
                ShowLeftWarning = true;
            }
            else
            {
                ShowLeftWarning = false;
            }

            //show the warning
            //if we are turning off in-situ for the right and we are using in-situ right now...
            if (_Session.Audiograms[EarSide.RIGHT_EAR] != null &&
                ((_Session.Audiograms[EarSide.RIGHT_EAR].UsingInSituCurves && OptionsList.RightSelectedValue.Option != AudiogramSelectionOptions.InSitu) ||
                //or if we are turning on in-situ for the right and we are not using in-situ right now...
                (!_Session.Audiograms[EarSide.RIGHT_EAR].UsingInSituCurves && OptionsList.RightSelectedValue.Option == AudiogramSelectionOptions.InSitu)))
            {
                ShowRightWarning = true;
            }
            else
            {
                ShowRightWarning = false;
            }
        }

        private ObjectName GetStringFromID(string stringID)
        {
            // Falls back to an ObjectName with id -1 and an empty string when the service has no
            // entry, so callers never receive null.
            ObjectName name = _StrSvcMgr.GetString(stringID);
            if (name != null)
            {
                return name;
            }

            return new ObjectName(-1, string.Empty);
        }

        private void Session_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any other property name is ignored, so curves, warnings and show flags are never
            // refreshed from this handler.
            if (e.PropertyName == "ActiveProductLeft" ||
                e.PropertyName == "ActiveProductRight")
            {
                GetEnabledValues();
            }
        }

        private void OptionsList_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Matches the property names published by ImportThresholdsDialogComboBoxItems' static
            // event args, so OptionsList must report its selection changes under those same names
            // for this refresh to run.
            if (e.PropertyName.Equals(ImportThresholdsDialogComboBoxItems.RightSelectedValueArgs.PropertyName) ||
                 e.PropertyName.Equals(ImportThresholdsDialogComboBoxItems.LeftSelectedValueArgs.PropertyName))
            {
                // Show flags and warnings depend only on the selections and audiograms, so they
                // are recomputed together; the enabled state does not depend on the selection.
                GetShowProperties();
                ShowWarningMessages();
            }
        }

        #endregion Methods

        #region IDisposable implementation

        /// <summary>
        /// Detaches both handlers by delegate equality, which a new handler built from the same
        /// method and target satisfies, then clears and nulls the option list and the session. It
        /// reads both fields without null checks, so it must run at most once, and no command or
        /// handler should run afterwards.
        /// </summary>
        public void Dispose()
        {
            OptionsList.PropertyChanged -= new PropertyChangedEventHandler(OptionsList_PropertyChanged);
            OptionsList.Values.Clear();
            OptionsList = null;

            _Session.PropertyChanged -= new PropertyChangedEventHandler(Session_PropertyChanged);
            _Session = null;
        }

        #endregion IDisposable implementation

        #region Static Fields

        /// <summary>
        /// Each entry pairs a string key with an ObjectName holding id -1 and display text; the
        /// whole type is handed to AddStrings in design mode.
        /// </summary>
        internal static class DesignTimeStringIDs
        {
            public static readonly Tuple<string, ObjectName> AudiogramSelectionCaption = new Tuple<string, ObjectName>("AudiogramSelectionCaption", new ObjectName(-1, "Audiogram Selection"));
            public static readonly Tuple<string, ObjectName> AudiogramSelectionMessage = new Tuple<string, ObjectName>("AudiogramSelectionMessage", new ObjectName(-1, "Choose the audiogram to use for this fitting."));
            public static readonly Tuple<string, ObjectName> ResetWarning = new Tuple<string, ObjectName>("ResetWarning", new ObjectName(-1, "This will reset gain and features settings on the instrument."));
            public static readonly Tuple<string, ObjectName> InSituAudiogram = new Tuple<string, ObjectName>("InSituAudiogram", new ObjectName(-1, "In-Situ Audiogram"));
            public static readonly Tuple<string, ObjectName> ConventionalAudiogram = new Tuple<string, ObjectName>("ConventionalAudiogram", new ObjectName(-1, "Conventional Audiogram"));
            public static readonly Tuple<string, ObjectName> Fit = new Tuple<string, ObjectName>("Fit", new ObjectName(-1, "Fit"));
            public static readonly Tuple<string, ObjectName> Cancel = new Tuple<string, ObjectName>("Cancel", new ObjectName(-1, "Cancel"));
            public static readonly Tuple<string, ObjectName> RightEar = new Tuple<string, ObjectName>("RightEar", new ObjectName(-1, "RightEar"));
            public static readonly Tuple<string, ObjectName> LeftEar = new Tuple<string, ObjectName>("LeftEar", new ObjectName(-1, "LeftEar"));
        }

        /// <summary>
        /// These are the string ids we actually need for this view.
        /// </summary>
        internal static class RunTimeStringIDs
        {
            /// <summary>
            /// This class looks up only ResetWarning, InSituAudiogram and ConventionalAudiogram
            /// through GetStringFromID; the whole type is passed to AddStrings at run time.
            /// </summary>
            public const string AudiogramSelectionCaption = "5843";
            public const string AudiogramSelectionMessage = "5844";
            public const string ResetWarning = "5845";
            public const string InSituAudiogram = "5846";
            public const string ConventionalAudiogram = "5847";
            public const string Fit = "1572";
            public const string Cancel = "2190";
            public const string RightEar = "2913";
            public const string LeftEar = "2914";
        }

        #endregion Static Fields
    }
}
