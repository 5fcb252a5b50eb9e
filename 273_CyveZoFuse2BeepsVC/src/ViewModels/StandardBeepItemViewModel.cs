/*
 * Backs one row of a beep and notification settings view. Each row holds a left and a right
 * hearing-instrument feature and shows each one as a combo box, an on/off switch or a volume
 * slider, depending on the feature's data type. GetFeatureValues reads the features and the
 * instrument into the bindable properties. Setters and the OnPropertyChanged override send user
 * changes back through SetFeatureOnHI, which writes the instrument and then synchronizes the
 * session. Items form a tree through Notifications: parents copy on/off, enabled, connected and
 * volume changes down to their children. While IsInitializing is true, property changes write
 * nothing to the instrument; preview sounds come from a shared sound manager whose events drive
 * the playing flags.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using CyveZo.Fuse2.BeepsVC.ViewModels.Common;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.XPlatform.Common;
using Prism.Commands;
using Prism.Ioc;

namespace CyveZo.Fuse2.BeepsVC.ViewModels;

public class StandardBeepItemViewModel : BaseViewModel
{
    #region [ Public Statics ]
    /// <summary>
    /// Signature of ButtonPressSelectionChanged, which the left and right combo box setters raise.
    /// </summary>
    public delegate void ButtonPressSelectionChangedEventHandler(object sender, ButtonPressSelectionChangedEventArgs e);

    /// <summary>
    /// Describes one combo box change: the ear side, the new selection (null when the selection was
    /// cleared), the selection it replaced, and the feature ID of that side's melody feature.
    /// </summary>
    public class ButtonPressSelectionChangedEventArgs
    {
        public FeatureValueViewModel FeatureValueViewModel { get; set; }

        public FeatureValueViewModel PreviousFeatureValueViewModel { get; set; }

        public string FeatureID { get; set; }

        public EarSide EarSide { get; }

        public ButtonPressSelectionChangedEventArgs(EarSide side, FeatureValueViewModel featureValueID, FeatureValueViewModel previousFeatureValueID, string featureID)
        {
            EarSide = side;
            FeatureValueViewModel = featureValueID;
            PreviousFeatureValueViewModel = previousFeatureValueID;
            FeatureID = featureID;
        }
    }
    #endregion

    #region [ Privates ] 

    /// <summary>
    /// Volume value that means a side is off. GetFeatureValues switches a side off when the
    /// instrument reports exactly this value, and SetFeatureVolumeToOffForSide writes 0 to switch a
    /// side off.
    /// </summary>
    private const short DB_OFF = 0;
    /// <summary>
    /// Reads and writes instrument feature values. Every use in this class goes through a null
    /// check, so without a handler volumes read as 0 and no writes happen.
    /// </summary>
    private readonly IFittingAPIFeaturesHandler _Features;
    /// <summary>
    /// Supplies the CROS transmitter side, the fitting type, the active products' connection and
    /// CROS mode, the modify permission and the device synchronization awaited after each write.
    /// CanModifySession in the first constructor, GetFeatureValues and SetFeatureOnHI use it
    /// without a null check, so they need a session.
    /// </summary>
    private readonly IFittingAPISessionPropertiesHandler _Session;
    /// <summary>
    /// Reports the CROS transmitter side. It is used without a null check when building combo items
    /// in GetFeatureValues and when switching an Int feature in HandleTurnOnOffSide.
    /// </summary>
    private readonly IFittingAPICrosBiCrosHandler _CrosHandler;
    /// <summary>
    /// True for items that pass changes down to Notifications. Only the second constructor sets it
    /// false, which makes a leaf child.
    /// </summary>
    private bool _IsParent;
    private bool _HasChildren = true;
    private ObjectName _Title;
    /// <summary>
    /// Side stored by StartMovie and reported by OnPlayMovieTimerTick when the hover timer fires.
    /// </summary>
    private EarSide _MovieEarSide;
    private StandardBeepsItemType _ItemType;
    /// <summary>
    /// Owning item. Only the constructors that take a parent set it, and only the wireless branch
    /// of HandleTurnOnOffSide reads it.
    /// </summary>
    private readonly StandardBeepItemViewModel _Parent;
    private bool _IsVolumeControl;
    private bool _IsLeftSidePlaying;
    private bool _IsRightSidePlaying;
    /// <summary>
    /// Shared source of preview sounds. SetupSoundManager subscribes to its per-side events and
    /// Dispose removes those handlers.
    /// </summary>
    private BeepsVCSoundServiceManager _SoundManager;

    #region Left side private variables
    private int _VolumeLeft;
    private BeepVolumeLimits _LeftVolumeLimits;
    /// <summary>
    /// Feature behind the left column. Its DataType decides whether the side shows a combo box, an
    /// on/off switch or a volume slider; null means the item has no left control.
    /// </summary>
    private readonly IFeature _LeftMelodyFeature;
    private bool _IsLeftSideOn;
    private FeatureValueViewModel _LeftComboBoxValue;
    private bool _IsLeftSideConnected;
    /// <summary>
    /// Starts true, but InitPlaySoundStatus resets it from whether the left feature has a sound
    /// command.
    /// </summary>
    private bool _IsLeftPlaySoundAvailable = true;
    /// <summary>
    /// Slider range, copied from the feature's DBMin and DBMax by GetFeatureValues.
    /// SetVolumeOffsetForSide keeps stepped volumes inside it.
    /// </summary>
    private int _MinimumVolumeLeft;
    private int _MaximumVolumeLeft;
    private bool _IsLeftSideEnabled;
    #endregion

    #region Right side private variables
    private int _VolumeRight;
    private BeepVolumeLimits _RightVolumeLimits;
    private readonly IFeature _RightMelodyFeature;
    private bool _IsRightSideOn;
    private FeatureValueViewModel _RightComboBoxValue;
    private bool _IsRightSideConnected;
    private bool _IsRightPlaySoundAvailable = true;
    private int _MinimumVolumeRight;
    private int _MaximumVolumeRight;
    private bool _IsRightSideEnabled;
    #endregion
    private bool _IsLeftComboBox;
    private bool _IsLeftSideOnlyOnOffFeature;
    private bool _IsLeftSideCheckBoxEnabled;
    private bool _UseLeftCrosTxLimitedDisplay;
    /// <summary>
    /// Holds a duration in milliseconds. The left combo setter stores 5000, 10000 or 2000 here, and
    /// a parent's TogglePlayLeftSideMelody reads its first child's value.
    /// </summary>
    private int _LeftComboBoxDelaySeconds;
    private bool _IsRightComboBox;
    private bool _IsRightSideOnlyOnOffFeature;
    private bool _IsRightSideCheckBoxEnabled;
    private bool _UseRightCrosTxLimitedDisplay;
    private int _RightComboBoxDelaySeconds;
    private bool _IsLeftSideCrosTX;
    private bool _IsRightSideCrosTX;
    /// <summary>
    /// When true, switching the side opposite the CROS transmitter on or off makes the transmitter
    /// side follow, through the IsLeftSideOn and IsRightSideOn setters.
    /// </summary>
    private bool _IsCrosSynchronizeOn;
    /// <summary>
    /// Full lists of value view models built by GetFeatureValues. The bound LeftComboBoxItems and
    /// RightComboBoxItems collections are copied from these lists.
    /// </summary>
    private List<FeatureValueViewModel> _LeftComboBoxVMMaster = new List<FeatureValueViewModel>();
    private List<FeatureValueViewModel> _RightComboBoxVMMaster = new List<FeatureValueViewModel>();
    private CyveZo.XPlatform.Common.ObjectName _ToolTip;
    private ObservableCollection<FeatureValueViewModel> _LeftComboBoxItems = new ObservableCollection<FeatureValueViewModel>();
    private ObservableCollection<FeatureValueViewModel> _RightComboBoxItems = new ObservableCollection<FeatureValueViewModel>();

    /// <summary>
    /// Sound IDs used by the toggle methods and matched against sound manager events. CacheSoundIDs
    /// fills them, and on a parent RefreshWirelessNotificationEnabledSoundId can replace them.
    /// </summary>
    internal string RightSoundID { get; set; } 
    internal string LeftSoundID { get; set; } 
    private ICyveZoLogger Logger { get; }
    /// <summary>
    /// Gates ButtonPressSelectionChanged. It starts false, so the selections made during the first
    /// GetFeatureValues raise no event; that method sets it true at its end, and
    /// SelectComboBoxItemWithFeatureValueId overrides it for a single selection.
    /// </summary>
    private bool NotifyComboBoxValueChanged { get; set; }

    #endregion

    #region [ Publics ]
    /// <summary>
    /// Raised by the combo setters after the new value is written and stored, but only while
    /// NotifyComboBoxValueChanged is true.
    /// </summary>
    public event ButtonPressSelectionChangedEventHandler ButtonPressSelectionChanged;

    /// <summary>
    /// Child items. The enabled, check box and connected setters and the volume and on/off handlers
    /// walk this collection to pass state down.
    /// </summary>
    public ObservableCollection<StandardBeepItemViewModel> Notifications { get; set; } = new ObservableCollection<StandardBeepItemViewModel>();
    /// <summary>
    /// Children that are used in this class only by Dispose.
    /// </summary>
    public ObservableCollection<StandardBeepItemViewModel> ButtonShortNotifications { get; set; } = new ObservableCollection<StandardBeepItemViewModel>();
    public ObservableCollection<StandardBeepItemViewModel> ButtonLongNotifications { get; set; } = new ObservableCollection<StandardBeepItemViewModel>();

    /// <summary>
    /// Set from sound manager events on the UI thread, not by the play commands. The toggle methods
    /// read it to choose between stopping and playing.
    /// </summary>
    public bool IsLeftSidePlaying
    {
        get => _IsLeftSidePlaying;
        set => SetProperty(ref _IsLeftSidePlaying, value);
    }

    public bool IsRightSidePlaying
    {
        get => _IsRightSidePlaying;
        set => SetProperty(ref _IsRightSidePlaying, value);
    }

    /// <summary>
    /// Extra features on each side that have no control of their own. Int features follow this
    /// item's slider volume, and Boolean features follow its on/off state.
    /// </summary>
    public List<IFeature> LeftSideNonUIFeatures { get; set; } = new List<IFeature>();
    public List<IFeature> RightSideNonUIFeatures { get; set; } = new List<IFeature>();
    /// <summary>
    /// While true, SetFeatureOnHI returns without writing, SetSliderFeatureValue does nothing, and
    /// HandleTurnOnOffSide skips its instrument writes and child updates. Each constructor keeps it
    /// set for its whole body.
    /// </summary>
    public bool IsInitializing { get; set; }
    public ObjectName Title
    {
        get => _Title;
        set => SetProperty(ref _Title, value);
    }
    public ICommand MouseEnterCommand { get; private set; }
    public ICommand MouseLeaveCommand { get; private set; }
    /// <summary>
    /// Created by InitThumbDragCompletedCommand. Running it writes the slider volume for the given
    /// side.
    /// </summary>
    public ICommand OnThumbDragCompleted { get; set; }
    public string SoundFile { get; set; }
    public bool IsVolumeControl
    {
        get => _IsVolumeControl;
        set => SetProperty(ref _IsVolumeControl, value);
    }
    /// <summary>
    /// Callbacks from the third constructor. MouseEnter runs once the hover timer fires, with the
    /// side and its feature ID; MouseLeave runs when the pointer leaves while a timer object
    /// exists.
    /// </summary>
    public Action<MouseCallbackArgs> MouseEnter { get; }
    public Action<EarSide> MouseLeave { get; }
    public StandardBeepsItemType ItemType
    {
        get => _ItemType;
        set => SetProperty(ref _ItemType, value);
    }

    public bool HasChildren
    {
        get => _HasChildren;
        set => SetProperty(ref _HasChildren, value);
    }

    public bool IsParent
    {
        get => _IsParent;
        set => SetProperty(ref _IsParent, value);
    }

    #region Left side properties

    public IFeature LeftMelodyFeature
    {
        get => _LeftMelodyFeature;
    }

    /// <summary>
    /// A change is copied to every child, and each child passes it on to its own children the same
    /// way.
    /// </summary>
    public bool IsLeftSideCheckBoxEnabled
    {
        get => _IsLeftSideCheckBoxEnabled;
        set
        {
            if (SetProperty(ref _IsLeftSideCheckBoxEnabled, value))
            {
                if ((Notifications?.Any()).GetValueOrDefault())
                {
                    foreach (var child in Notifications)
                        child.IsLeftSideCheckBoxEnabled = value;
                }
            }
        }
    }

    /// <summary>
    /// Says whether the left column has its own control. The IsLeftSideConnected setter checks it,
    /// and SetVolumeOffsetForSide uses it to decide whether a parent adjusts itself or hands the
    /// step to its children.
    /// </summary>
    public bool LeftHasAControl { get; set; }

    /// <summary>
    /// Follows IsLeftSideOn through OnPropertyChanged and is copied to every child when it changes.
    /// </summary>
    public bool IsLeftSideEnabled
    {
        get => _IsLeftSideEnabled;
        set
        {
            if (SetProperty(ref _IsLeftSideEnabled, value))
            {
                if ((Notifications?.Any()).GetValueOrDefault())
                {
                    foreach (var child in Notifications)
                        child.IsLeftSideEnabled = value;
                }
            }
        }
    }
    /// <summary>
    /// Left preview command. It is created only when the left feature has a sound command and stays
    /// null otherwise.
    /// </summary>
    public DelegateCommand PlayLeftSideMelodyCommand { get; set; }

    /// <summary>
    /// The stored flag changes only while LeftHasAControl is true, but every child receives the
    /// value either way, so a parent without a left control still connects or disconnects its
    /// children.
    /// </summary>
    public bool IsLeftSideConnected
    {
        get => _IsLeftSideConnected;
        set
        {
            if (LeftHasAControl)
            {
                SetProperty(ref _IsLeftSideConnected, value);
            }

            Notifications?.ToList().ForEach(x => x.IsLeftSideConnected = value);
        }
    }
    /// <summary>
    /// A change runs HandleTurnOnOffSide through OnPropertyChanged. With CROS synchronization on
    /// and the right side as transmitter, the right side follows; SetProperty returns false once
    /// both values match, so the mirroring stops after one round.
    /// </summary>
    public bool IsLeftSideOn
    {
        get => _IsLeftSideOn;
        set
        {
            if (SetProperty(ref _IsLeftSideOn, value))
            {
                if (_IsCrosSynchronizeOn && _IsRightSideCrosTX)
                {
                    IsRightSideOn = value;
                }
            }
        }
    }
    /// <summary>
    /// Upper and lower slider bounds, taken from the melody feature's DBMax and DBMin.
    /// </summary>
    public int MaximumVolumeLeft
    {
        get => _MaximumVolumeLeft;
        set => SetProperty(ref _MaximumVolumeLeft, value);
    }
    public int MinimumVolumeLeft
    {
        get => _MinimumVolumeLeft;
        set => SetProperty(ref _MinimumVolumeLeft, value);
    }
    /// <summary>
    /// Each change reaches OnPropertyChanged, which writes the value through SetSliderFeatureValue.
    /// Outside initialization, assigning this property is enough to start an instrument write.
    /// </summary>
    public int VolumeLeft
    {
        get => _VolumeLeft;
        set => SetProperty(ref _VolumeLeft, value);
    }

    public bool IsLeftPlaySoundAvailable
    {
        get => _IsLeftPlaySoundAvailable;
        set => SetProperty(ref _IsLeftPlaySoundAvailable, value);
    }

    public ObservableCollection<FeatureValueViewModel> LeftComboBoxItems
    {
        get => _LeftComboBoxItems;
        set => SetProperty(ref _LeftComboBoxItems, value);
    }
    /// <summary>
    /// Ignored when there is no left feature, or when the new value has the same FeatureValueId as
    /// the current one, so reselecting an equal item writes nothing. Otherwise a non-null value is
    /// written to the instrument and mirrored to linked buttons before it is stored; null only
    /// clears the selection.
    /// </summary>
    public FeatureValueViewModel LeftComboBoxValue
    {
        get => _LeftComboBoxValue;
        set
        {
            if (_LeftMelodyFeature != null)
            {
                var previousValue = _LeftComboBoxValue;
                if (previousValue?.FeatureValue.FeatureValueId != value?.FeatureValue.FeatureValueId)
                {
                    if (value != null)
                    {
                        // Wait() blocks the setter until the instrument write and device
                        // synchronization finish. During initialization SetFeatureOnHI returns at
                        // once.
                        SetFeatureOnHI(EarSide.Left, _LeftMelodyFeature.FeatureID, value.FeatureValue).Wait();
                        SynchronizeButtonFeatures(EarSide.Left, _LeftMelodyFeature.FeatureID, value.FeatureValue);
                    }

                    SetProperty(ref _LeftComboBoxValue, value);
                    if (NotifyComboBoxValueChanged)
                    {
                        ButtonPressSelectionChanged?.Invoke(this, new ButtonPressSelectionChangedEventArgs(EarSide.Left, value, previousValue, _LeftMelodyFeature?.FeatureID));
                    }

                    // Sets the duration used by delayed-activation previews: Seconds5 gives 5000,
                    // Seconds10 gives 10000, and any other ID or a cleared selection gives 2000.
                    switch (_LeftComboBoxValue?.FeatureValue?.FeatureValueId)
                    {
                        case "Seconds5":
                            _LeftComboBoxDelaySeconds = 5000;
                            break;

                        case "Seconds10":
                            _LeftComboBoxDelaySeconds = 10000;
                            break;

                        default:
                            _LeftComboBoxDelaySeconds = 2000;
                            break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Read by a parent's preview toggle through its first child.
    /// </summary>
    public int LeftComboBoxDelaySeconds => _LeftComboBoxDelaySeconds;

    public bool UseLeftCrosTxLimitedDisplay
    {
        get => _UseLeftCrosTxLimitedDisplay;
        set => SetProperty(ref _UseLeftCrosTxLimitedDisplay, value);
    }

    /// <summary>
    /// When the changed feature is the long volume-down press and the session reports the up and
    /// down long presses as synchronized for that side, the same value is also written to the long
    /// volume-up press. The write goes straight through the features handler, so unlike
    /// SetFeatureOnHI it is not skipped during initialization and no device synchronization follows
    /// it here.
    /// </summary>
    void SynchronizeButtonFeatures(EarSide side, string featureID, FeatureValue featureValue)
    {
        if (HasSynchedUpDownLongButtonPush(side, featureID))
        {
            _Features?.SetInstrumentFeature(side, "Os.VolumeUpLongEvent", featureValue, true);
        }
    }

    public bool IsLeftComboBox
    {
        get => _IsLeftComboBox;
        set => SetProperty(ref _IsLeftComboBox, value);
    }

    public bool IsLeftSideOnlyOnOffFeature
    {
        get => _IsLeftSideOnlyOnOffFeature;
        set => SetProperty(ref _IsLeftSideOnlyOnOffFeature, value);
    }

    public bool IsLeftSideCrosTX
    {
        get => _IsLeftSideCrosTX;
        set => SetProperty(ref _IsLeftSideCrosTX, value);
    }
    #endregion

    #region Right side properties
    /// <summary>
    /// Right-column counterpart of IsLeftSideCheckBoxEnabled, copied to every child when it
    /// changes.
    /// </summary>
    public bool IsRightSideCheckBoxEnabled
    {
        get => _IsRightSideCheckBoxEnabled;
        set
        {
            if (SetProperty(ref _IsRightSideCheckBoxEnabled, value))
            {
                if ((Notifications?.Any()).GetValueOrDefault())
                {
                    foreach (var child in Notifications)
                        child.IsRightSideCheckBoxEnabled = value;
                }
            }
        }
    }

    public bool RightHasAControl { get; set; }

    public bool IsRightSideEnabled
    {
        get => _IsRightSideEnabled;
        set
        {
            if (SetProperty(ref _IsRightSideEnabled, value))
            { 
                if ((Notifications?.Any()).GetValueOrDefault())
                {
                    foreach (var child in Notifications)
                        child.IsRightSideEnabled = value;
                }
            }
        }
    }
    public IFeature RightMelodyFeature
    {
        get => _RightMelodyFeature;
    }
    public DelegateCommand PlayRightSideMelodyCommand { get; set; }

    /// <summary>
    /// Same rule as IsLeftSideConnected: the flag is stored only while RightHasAControl is true,
    /// but every child always receives the value.
    /// </summary>
    public bool IsRightSideConnected
    {
        get => _IsRightSideConnected;
        set
        {
            if (RightHasAControl)
            {
                SetProperty(ref _IsRightSideConnected, value);
            }
            Notifications?.ToList().ForEach(x => x.IsRightSideConnected = value);
        }
    }
    /// <summary>
    /// Right-column counterpart of IsLeftSideOn. With CROS synchronization on and the left side as
    /// transmitter, the left side follows.
    /// </summary>
    public bool IsRightSideOn
    {
        get => _IsRightSideOn;
        set
        {
            if (SetProperty(ref _IsRightSideOn, value))
            {
                if (_IsCrosSynchronizeOn && _IsLeftSideCrosTX)
                {
                    IsLeftSideOn = value;
                }
            }
        }
    }
    public int VolumeRight
    {
        get => _VolumeRight;
        set => SetProperty(ref _VolumeRight, value);
    }
    public int MaximumVolumeRight
    {
        get => _MaximumVolumeRight;
        set => SetProperty(ref _MaximumVolumeRight, value);
    }
    public int MinimumVolumeRight
    {
        get => _MinimumVolumeRight;
        set => SetProperty(ref _MinimumVolumeRight, value);
    }
    public bool IsRightPlaySoundAvailable
    {
        get => _IsRightPlaySoundAvailable;
        set => SetProperty(ref _IsRightPlaySoundAvailable, value);
    }
    public ObservableCollection<FeatureValueViewModel> RightComboBoxItems
    {
        get => _RightComboBoxItems;
        set => SetProperty(ref _RightComboBoxItems, value);
    }
    /// <summary>
    /// Right-column counterpart of LeftComboBoxValue, with the same same-ID check, blocking write,
    /// button mirroring, event and delay mapping.
    /// </summary>
    public FeatureValueViewModel RightComboBoxValue
    {
        get => _RightComboBoxValue;
        set
        {
            if (_RightMelodyFeature != null)
            {
                var previousValue = _RightComboBoxValue;
                if (previousValue?.FeatureValue.FeatureValueId != value?.FeatureValue.FeatureValueId)
                {
                    if (value != null)
                    {
                        SetFeatureOnHI(EarSide.Right, _RightMelodyFeature.FeatureID, value.FeatureValue).Wait();
                        SynchronizeButtonFeatures(EarSide.Right, _RightMelodyFeature.FeatureID, value.FeatureValue);
                    }

                    SetProperty(ref _RightComboBoxValue, value);
                    if (NotifyComboBoxValueChanged)
                    {
                        ButtonPressSelectionChanged?.Invoke(this, new ButtonPressSelectionChangedEventArgs(EarSide.Right, value, previousValue, _RightMelodyFeature?.FeatureID));
                    }

                    switch (_RightComboBoxValue?.FeatureValue?.FeatureValueId)
                    {
                        case "Seconds5":
                            _RightComboBoxDelaySeconds = 5000;
                            break;

                        case "Seconds10":
                            _RightComboBoxDelaySeconds = 10000;
                            break;

                        default:
                            _RightComboBoxDelaySeconds = 2000;
                            break;
                    }
                }
            }
        }
    }

    public int RightComboBoxDelaySeconds => _RightComboBoxDelaySeconds;

    public bool IsRightComboBox
    {
        get => _IsRightComboBox;
        set => SetProperty(ref _IsRightComboBox, value);
    }

    public bool IsRightSideOnlyOnOffFeature
    {
        get => _IsRightSideOnlyOnOffFeature;
        set => SetProperty(ref _IsRightSideOnlyOnOffFeature, value);
    }

    public bool UseRightCrosTxLimitedDisplay
    {
        get => _UseRightCrosTxLimitedDisplay;
        set => SetProperty(ref _UseRightCrosTxLimitedDisplay, value);
    }

    public bool IsRightSideCrosTX
    {
        get => _IsRightSideCrosTX;
        set => SetProperty(ref _IsRightSideCrosTX, value);
    }

    #endregion

    /// <summary>
    /// Read by the IsLeftSideOn and IsRightSideOn setters to decide whether the CROS transmitter
    /// side follows an on/off change.
    /// </summary>
    public bool IsCrosSynchronizeOn
    {
        get => _IsCrosSynchronizeOn;
        set => SetProperty(ref _IsCrosSynchronizeOn, value);
    }

    public CyveZo.XPlatform.Common.ObjectName ToolTip
    {
        get => _ToolTip;
        set => SetProperty(ref _ToolTip, value);
    }
    #endregion
    /// <summary>
    /// Builds a top-level parent. The has-control flags come from the caller, while the CROS
    /// transmitter side and CanModify come from the session.
    /// </summary>
    public StandardBeepItemViewModel(ObjectName title,
        IFeature leftMelodyFeature,
        IFeature rightMelodyFeature,
        bool leftHasAControl,
        bool rightHasAControl,
        IFittingAPIFeaturesHandler fittingAPIFeaturesHandler,
        IStringServiceManager stringServiceManager,
        IFittingAPISessionPropertiesHandler session,
        IFittingAPICrosBiCrosHandler crosBiCrosHandler,
        BeepsVCSoundServiceManager soundManager,
        ICyveZoLogger logger = null) : base(stringServiceManager)
    {
        // Set before any property is assigned, so loading values writes nothing to the instrument.
        IsInitializing = true;
        // Subscribed first, so the sound events are wired before any other state is loaded.
        SetupSoundManager(soundManager);
        _Session = session;
        _Features = fittingAPIFeaturesHandler;
        _CrosHandler = crosBiCrosHandler;
        // The logger is resolved from the Prism container.
        Logger = ContainerLocator.Container.Resolve<ICyveZoLogger>();
        Title = title;
        _LeftMelodyFeature = leftMelodyFeature;
        _RightMelodyFeature = rightMelodyFeature;
        IsParent = true;
        // The has-control flag must be set before IsRightSideConnected, because that setter stores
        // a value only while the flag is true.
        RightHasAControl = rightHasAControl;
        if (rightHasAControl)
        {
            IsRightSideConnected = rightHasAControl;
            // OnPropertyChanged still runs HandleTurnOnOffSide here. While initializing, switching
            // a side on only re-evaluates the play command, which does not exist yet.
            IsRightSideOn = true;
            IsRightSideEnabled = true;
            IsRightSideCheckBoxEnabled = true;
        }

        LeftHasAControl = leftHasAControl;
        if (leftHasAControl)
        {
            IsLeftSideConnected = leftHasAControl;
            IsLeftSideOn = true;
            IsLeftSideEnabled = true;
            IsLeftSideCheckBoxEnabled = true;
        }

        UseRightCrosTxLimitedDisplay = false;
        UseLeftCrosTxLimitedDisplay = false;
        // Without a session, the default EarSide value is compared instead.
        var crosTXSide = _Session?.GetCrosTxSide() ?? default(EarSide);
        IsLeftSideCrosTX = crosTXSide == EarSide.Left;
        IsRightSideCrosTX = crosTXSide == EarSide.Right;

        // Loads combo items, on state and volumes from the features and the instrument.
        // NotifyComboBoxValueChanged is still false at this point, so the initial selections raise
        // no selection event.
        GetFeatureValues(EarSide.Both);
        InitThumbDragCompletedCommand();
        InitPlaySoundStatus();
        CanModify = _Session.CanModifySession;

        // Sound IDs are cached last, once the features are in place.
        CacheSoundIDs();
        IsInitializing = false;
    }

    /// <summary>
    /// Builds a leaf child that does not pass changes down. Its has-control flags follow whether
    /// each feature exists, and its CROS transmitter sides come from the CROS handler.
    /// </summary>
    public StandardBeepItemViewModel(StandardBeepItemViewModel parent, IFeature leftMelodyFeature, IFeature rightMelodyFeature, IFittingAPIFeaturesHandler fittingAPIFeaturesHandler, IFittingAPICrosBiCrosHandler crosBiCrosHandler, ObjectName title, IStringServiceManager stringServiceManager, IFittingAPISessionPropertiesHandler session, BeepsVCSoundServiceManager soundManager, ICyveZoLogger logger = null) : base(stringServiceManager)
    {
        IsInitializing = true;
        SetupSoundManager(soundManager);
        _Session = session;
        _Features = fittingAPIFeaturesHandler;
        _CrosHandler = crosBiCrosHandler;
        Logger = ContainerLocator.Container.Resolve<ICyveZoLogger>();
        _LeftMelodyFeature = leftMelodyFeature;
        _RightMelodyFeature = rightMelodyFeature;
        RightHasAControl = _RightMelodyFeature != null;
        LeftHasAControl = _LeftMelodyFeature != null;
        Title = title;
        _IsParent = false;
        _Parent = parent;
        _UseRightCrosTxLimitedDisplay = false;
        _UseLeftCrosTxLimitedDisplay = false;
        // Fields are written directly, so no change notification is raised.
        _IsLeftSideCrosTX = _CrosHandler?.IsTxSide(EarSide.Left) ?? false;
        _IsRightSideCrosTX = _CrosHandler?.IsTxSide(EarSide.Right) ?? false;
        // The has-control flags were set above, so InitSides can store the connected flags.
        // GetFeatureValues then replaces the on state with values read from the features.
        InitSides();
        GetFeatureValues(EarSide.Both);
        InitThumbDragCompletedCommand();
        InitPlaySoundStatus();
        CacheSoundIDs();
        IsInitializing = false;
    }
    /// <summary>
    /// Builds an item that is both a parent and attached to a parent, with hover callbacks. Unlike
    /// the other constructors, it forces IsVolumeControl false after loading, copies connected
    /// state from a parent that shows a slider or combo box, and derives the combo flags from the
    /// connected state.
    /// </summary>
    public StandardBeepItemViewModel(
        StandardBeepItemViewModel parent,
        IFeature leftMelodyFeature,
        IFeature rightMelodyFeature,
        IFittingAPIFeaturesHandler fittingAPIFeaturesHandler,
        IFittingAPICrosBiCrosHandler crosBiCrosHandler,
        ObjectName title,
        string fID,
        Action<MouseCallbackArgs> mouseEnterCallback,
        Action<EarSide> mouseLeaveCallback,
        IStringServiceManager stringService,
        IFittingAPISessionPropertiesHandler session,
        BeepsVCSoundServiceManager soundManager,
        ICyveZoLogger logger = null) : base(stringService)
    {
        IsInitializing = true;
        SetupSoundManager(soundManager);
        _Session = session;
        _Features = fittingAPIFeaturesHandler;
        _CrosHandler = crosBiCrosHandler;
        Logger = ContainerLocator.Container.Resolve<ICyveZoLogger>();
        _LeftMelodyFeature = leftMelodyFeature;
        _RightMelodyFeature = rightMelodyFeature;
        Title = title;
        _IsParent = true;
        _Parent = parent;
        InitSides();
        GetFeatureValues(EarSide.Both);
        // Overrides any true value that GetFeatureValues set for an Int or MELODY feature.
        IsVolumeControl = false;
        if (parent != null)
        {
            // Connected state is inherited only from a parent that shows a slider or a combo box
            // on either side.
            if (parent.IsVolumeControl || parent.IsLeftComboBox || parent.IsRightComboBox)
            {
                IsRightSideConnected = parent.IsRightSideConnected;
                IsLeftSideConnected = parent.IsLeftSideConnected;
            }
        }
        // Replaces the combo flags set by GetFeatureValues with the connected flags.
        IsLeftComboBox = IsLeftSideConnected;
        IsRightComboBox = IsRightSideConnected;

        // The has-control flags are set only here, after InitSides and the connected assignments
        // above have already run.
        RightHasAControl = _RightMelodyFeature != null;
        LeftHasAControl = _LeftMelodyFeature != null;

        UseRightCrosTxLimitedDisplay = false;
        UseLeftCrosTxLimitedDisplay = false;
        IsLeftSideCrosTX = _CrosHandler?.IsTxSide(EarSide.Left) ?? false;
        IsRightSideCrosTX = _CrosHandler?.IsTxSide(EarSide.Right) ?? false;

        InitPlaySoundStatus();

        MouseEnter = mouseEnterCallback;
        MouseLeave = mouseLeaveCallback;
        // The hover commands take a nullable side, and StartMovie ignores null.
        MouseEnterCommand = new DelegateCommand<EarSide?>(StartMovie);
        MouseLeaveCommand = new DelegateCommand<EarSide?>(StopMovie);

        CacheSoundIDs();
        IsInitializing = false;
    }

    #region [ Overrides ]
    /// <summary>
    /// Turns property changes into instrument writes. An on/off change makes the enabled flag
    /// follow and runs HandleTurnOnOffSide, and a volume change runs SetSliderFeatureValue. Because
    /// this method is async void, the setter that raised the change returns before the awaited
    /// writes finish.
    /// </summary>
    protected override async void OnPropertyChanged(PropertyChangedEventArgs args)
    {
        // The base call runs first, so bindings see the new value before the follow-up work
        // starts.
        base.OnPropertyChanged(args);
        if (args.PropertyName == nameof(IsLeftSideOn))
        {
            IsLeftSideEnabled = IsLeftSideOn;
            await HandleTurnOnOffSide(EarSide.Left, IsLeftSideOn);
        }
        else if(args.PropertyName == nameof(VolumeLeft))
        {
            await SetSliderFeatureValue(EarSide.Left);
        }
        else if (args.PropertyName == nameof(IsRightSideOn))
        {
            IsRightSideEnabled = IsRightSideOn;
            await HandleTurnOnOffSide(EarSide.Right, IsRightSideOn);
        }
        else if (args.PropertyName == nameof(VolumeRight))
        {
            await SetSliderFeatureValue(EarSide.Right);
        }
    }
    #endregion

    #region Public Methods
    /// <summary>
    /// Copies settings from one ear to the other on this item and its children. On state and volume
    /// are copied when both sides have controls or features, and the combo selection is copied by
    /// matching FeatureValueId. Any other side value does nothing, and exceptions are logged; the
    /// result is always true.
    /// </summary>
    public async Task<bool> CopySideToSide(EarSide fromSide, EarSide toSide)
    {
        try
        {
            switch(fromSide)
            {
                case EarSide.Right:
                    {
                        // Volume is copied only when the target side ends up on. Switching the
                        // side off is handled by the IsLeftSideOn change itself.
                        if ((LeftHasAControl && RightHasAControl) || (RightMelodyFeature != null && LeftMelodyFeature != null))
                        {
                            IsLeftSideOn = IsRightSideOn;
                            if (IsLeftSideOn)
                            {
                                VolumeLeft = VolumeRight;
                                await SetSliderFeatureValue(EarSide.Left);
                            }
                        }

                        if (LeftComboBoxItems != null)
                        {
                            var valueId = RightComboBoxValue?.FeatureValue?.FeatureValueId;
                            // When no item matches, null is selected, which clears the left
                            // selection without writing to the instrument.
                            LeftComboBoxValue = LeftComboBoxItems.FirstOrDefault(x => x.FeatureValue.FeatureValueId == valueId);
                        }

                        // Assignments to a child reach the instrument through that child's own
                        // OnPropertyChanged handlers.
                        foreach (var child in Notifications)
                        {
                            if (child.IsRightComboBox)
                            {
                                var valueId = child.RightComboBoxValue?.FeatureValue?.FeatureValueId;
                                child.LeftComboBoxValue = child.LeftComboBoxItems.FirstOrDefault(x => x.FeatureValue.FeatureValueId == valueId);
                            }
                            if ((child.LeftHasAControl && child.RightHasAControl) || (child.RightMelodyFeature != null && child.LeftMelodyFeature != null))
                            {
                                child.IsLeftSideOn = child.IsRightSideOn;
                                child.VolumeLeft = child.VolumeRight;
                                await SetSliderFeatureValue(EarSide.Left);
                            }
                        }
                    }
                    break;
                case EarSide.Left:
                    {
                        if ((RightHasAControl && LeftHasAControl) || (LeftMelodyFeature != null && RightMelodyFeature != null))
                        {
                            IsRightSideOn = IsLeftSideOn;
                            if (IsRightSideOn)
                            {
                                VolumeRight = VolumeLeft;
                                await SetSliderFeatureValue(EarSide.Right);
                            }
                        }

                        if (RightComboBoxItems != null)
                        {
                            var valueId = LeftComboBoxValue?.FeatureValue?.FeatureValueId;
                            RightComboBoxValue = RightComboBoxItems.FirstOrDefault(x => x.FeatureValue.FeatureValueId == valueId);
                        }

                        foreach (var child in Notifications)
                        {
                            if (child.IsLeftComboBox)
                            {
                                var valueId = child.LeftComboBoxValue?.FeatureValue?.FeatureValueId;
                                child.RightComboBoxValue = child.RightComboBoxItems.FirstOrDefault(x => x.FeatureValue.FeatureValueId == valueId);
                            }
                            if ((child.LeftHasAControl && child.RightHasAControl) || (child.RightMelodyFeature != null && child.LeftMelodyFeature != null))
                            {
                                child.IsRightSideOn = child.IsLeftSideOn;
                                child.VolumeRight = child.VolumeLeft;
                                await SetSliderFeatureValue(EarSide.Right);
                            }
                        }
                    }
                    break;
            }
            
            
        }
        catch (Exception e)
        {
            CyveZoLogger.Instance.LogException(e);
        }
        return true;
    }

    /// <summary>
    /// Summarizes the title and both sides' on state and volume.
    /// </summary>
    public override string ToString()
    {
        return $"Title: {Title}, IsRightSideOn: {IsRightSideOn}, VolumeRight: {VolumeRight}, IsLeftSideOn: {IsLeftSideOn}, VolumeLeft: {VolumeLeft}";
    }

    /// <summary>
    /// Writes one side's slider volume. A null side, Both, or the initialization phase does
    /// nothing. When the item is a volume control and the side is on, a parent writes its own
    /// feature if it has one and pushes the volume to every child, whose change handlers then write
    /// their own features; a child writes its feature directly.
    /// </summary>
    public async Task SetSliderFeatureValue(EarSide? side )
    {
        if(side.HasValue && !IsInitializing)
        {
            switch (side)
            {
                case EarSide.Left:
                    if(IsVolumeControl && IsLeftSideOn)
                    {
                        if(_IsParent)
                        {
                            if(_LeftMelodyFeature != null)
                            {
                                // The in-memory feature value is updated together with the
                                // instrument, so later reads such as GetCurrentOrDefaultValue see
                                // it.
                                _LeftMelodyFeature.FeatureValue = VolumeLeft;
                                await SetFeatureOnHI(EarSide.Left, _LeftMelodyFeature.FeatureID, VolumeLeft);
                            }

                            foreach (var child in Notifications)
                            {
                                // For example, with parent VolumeLeft at 5, each child gets 5 and
                                // its OnPropertyChanged writes 5 to its own left feature.
                                child.VolumeLeft = VolumeLeft;
                            }
                        }
                        else
                        {
                            _LeftMelodyFeature.FeatureValue = VolumeLeft;
                            await SetFeatureOnHI(EarSide.Left, _LeftMelodyFeature.FeatureID, VolumeLeft);
                        }
                        
                    }

                    // Runs whether or not the side is on, so setting the volume to 0 also zeroes
                    // these Int features.
                    foreach (var leftSideNonUIFeature in LeftSideNonUIFeatures)
                    {
                        if (leftSideNonUIFeature.DataType == FeatureDataType.Int)
                        {
                            leftSideNonUIFeature.FeatureValue = VolumeLeft;
                            await SetFeatureOnHI(EarSide.Left, leftSideNonUIFeature.FeatureID, VolumeLeft);
                        }
                    }
                    break;
                case EarSide.Right:
                    if (IsVolumeControl && _IsRightSideOn)
                    {
                        if (_IsParent)
                        {
                            if (_RightMelodyFeature != null)
                            {
                                _RightMelodyFeature.FeatureValue = VolumeRight;
                                await SetFeatureOnHI(EarSide.Right, _RightMelodyFeature.FeatureID, VolumeRight);
                            }

                            foreach (var child in Notifications)
                            {
                                child.VolumeRight = VolumeRight;
                            }
                        }
                        else
                        {
                            _RightMelodyFeature.FeatureValue = VolumeRight;
                            await SetFeatureOnHI(EarSide.Right, _RightMelodyFeature.FeatureID, VolumeRight);
                        }
                    }

                    foreach (var rightSideNonUIFeature in RightSideNonUIFeatures)
                    {
                        if (rightSideNonUIFeature.DataType == FeatureDataType.Int)
                        {
                            rightSideNonUIFeature.FeatureValue = VolumeRight;
                            await SetFeatureOnHI(EarSide.Right, rightSideNonUIFeature.FeatureID, VolumeRight);
                        }
                    }
                    break;
            }
        }
         
    }

    /// <summary>
    /// Reloads one side, or both, from the features and the instrument. It then raises change
    /// notifications so bindings re-read combo items, selection, volume, and on and enabled state
    /// even when nothing changed, and repeats the same for every child.
    /// </summary>
    public void ReSyncAllValues(EarSide side)
    {
        GetFeatureValues(side);

        if (_LeftMelodyFeature != null)
        {
            if (IsLeftComboBox)
            {
                RaisePropertyChanged(nameof(LeftComboBoxItems));
                RaisePropertyChanged(nameof(LeftComboBoxValue));
            }
            
            if(IsVolumeControl)
            {
                RaisePropertyChanged(nameof(VolumeLeft));
            }

            RaisePropertyChanged(nameof(IsLeftSideOn));
            RaisePropertyChanged(nameof(IsLeftSideEnabled));
        }

        if (_RightMelodyFeature != null)
        { 
            if (IsRightComboBox)
            {
                RaisePropertyChanged(nameof(RightComboBoxItems));
                RaisePropertyChanged(nameof(RightComboBoxValue));
            }

            if (IsVolumeControl)
            {
                RaisePropertyChanged(nameof(VolumeRight));
            }

            RaisePropertyChanged(nameof(IsRightSideOn));
            RaisePropertyChanged(nameof(IsRightSideEnabled));
        }

        foreach (var notification in Notifications)
        {
            notification.ReSyncAllValues(side);
        }
    }

    /// <summary>
    /// Adds a step to one side's volume. A parent with no control on that side hands the step to
    /// each child. Otherwise the side must be on, and the sum is bounded by the side's minimum and
    /// maximum through MathHelper.ClampValue before it is stored and written. For example,
    /// VolumeLeft -4 with offset 3 and range -10 to 0 gives -1; Both changes nothing.
    /// </summary>
    public async Task SetVolumeOffsetForSide(EarSide side, int offset)
    {
        if (_IsParent && ((side == EarSide.Left && !LeftHasAControl) || (side == EarSide.Right && !RightHasAControl)))
        {
            foreach(var child in Notifications)
            {
                await child.SetVolumeOffsetForSide(side, offset);
            }
        }
        else
        {
            if ((side == EarSide.Right && IsRightSideOn) || (side == EarSide.Left && IsLeftSideOn))
            {
                var newValue = 0;
                switch (side)
                {
                    case EarSide.Left:
                        newValue = _VolumeLeft + offset;
                        break;
                    case EarSide.Right:
                        newValue = _VolumeRight + offset;
                        break;
                }
                newValue = MathHelper.ClampValue(newValue, side == EarSide.Right ? MinimumVolumeRight : MinimumVolumeLeft, side == EarSide.Right ? MaximumVolumeRight : MaximumVolumeLeft);

                switch (side)
                {
                    case EarSide.Left:
                        VolumeLeft = newValue;
                        break;
                    case EarSide.Right:
                        VolumeRight = newValue;
                        break;
                }
                // The assignment above already starts a write through OnPropertyChanged. Awaiting
                // this call lets the caller wait for a write to finish.
                await SetSliderFeatureValue(side);
            }
        }
    }

    /// <summary>
    /// Reloads both sides from the features without the extra notifications that ReSyncAllValues
    /// sends.
    /// </summary>
    public void Refresh()
    {
        GetFeatureValues(EarSide.Both);
    }

    /// <summary>
    /// Stops the hover timer, disposes the children in all three child collections, clears the
    /// lists, and detaches from the sound manager so its events no longer reach this item.
    /// </summary>
    public override void Dispose()
    {
        DisposeTimer();
        foreach(var leftRightChild in Notifications)
        {
            if (leftRightChild != null)
                leftRightChild.Dispose();
        }

        foreach (var buttonChild in ButtonShortNotifications)
        {
            if (buttonChild != null) 
                buttonChild.Dispose();
        }

        foreach (var buttonChild in ButtonLongNotifications)
        {
            if (buttonChild != null)
                buttonChild.Dispose();
        }

        Notifications?.ToList().ForEach(x => x.Dispose());

        Notifications?.Clear();

        if (PlayMovieTimer != null)
        {
            PlayMovieTimer.Stop();
            PlayMovieTimer.Tick -= OnPlayMovieTimerTick;
        }

        LeftSideNonUIFeatures?.Clear();
        RightSideNonUIFeatures?.Clear();

        if (_SoundManager?.Left != null)
        {
            _SoundManager.Left.StartedPlaying -= OnLeftSideStartedPlaying;
            _SoundManager.Left.StoppedPlaying -= OnLeftSideStoppedPlaying;
        }
        if (_SoundManager?.Right != null)
        {
            _SoundManager.Right.StartedPlaying -= OnRightSideStartedPlaying;
            _SoundManager.Right.StoppedPlaying -= OnRightSideStoppedPlaying;
        }
    }

    /// <summary>
    /// Selects the item with the given FeatureValueId on one side, with the selection event enabled
    /// or silenced for this call only; the previous flag is restored afterwards. An unknown ID
    /// selects null and clears the selection, and the usual setter rules apply, so reselecting the
    /// same ID does nothing.
    /// </summary>
    public void SelectComboBoxItemWithFeatureValueId(EarSide side, string featureValueID, bool notifyComboBoxValueChanged = false)
    {
        var tmpNotifyComboBoxValueChanged = NotifyComboBoxValueChanged;
        NotifyComboBoxValueChanged = notifyComboBoxValueChanged;
        if (side == EarSide.Left)
        {
            LeftComboBoxValue = LeftComboBoxItems.FirstOrDefault(x => x.FeatureValue?.FeatureValueId == featureValueID);
        }
        else if (side == EarSide.Right)
        {
            RightComboBoxValue = RightComboBoxItems.FirstOrDefault(x => x.FeatureValue?.FeatureValueId == featureValueID);
        }
        NotifyComboBoxValueChanged = tmpNotifyComboBoxValueChanged;
    }

    /// <summary>
    /// Selects the feature's default value on one side when that default is a FeatureValue;
    /// otherwise nothing is selected. The side's melody feature is needed.
    /// </summary>
    public void SelectComboBoxItemDefaultFeaturevalueId(EarSide side, bool notifyComboBoxValueChanged = false)
    {
        FeatureValue defaultValue = null;

        switch (side)
        {
            case EarSide.Left:
                defaultValue = LeftMelodyFeature.DefaultFeatureValue as FeatureValue;
                break;
            case EarSide.Right:
                defaultValue = RightMelodyFeature.DefaultFeatureValue as FeatureValue;
                break;
        }
        if (defaultValue != null)
        {
            SelectComboBoxItemWithFeatureValueId(side, defaultValue.FeatureValueId, notifyComboBoxValueChanged);
        }
    }

    /// <summary>
    /// Without an argument, compares both selected IDs, so two empty selections count as a match.
    /// With an ID, the result is true only when one side holds that ID and both sides match. For
    /// example, A and A with "A" gives true, A and B with "A" gives false, and B and B with "A"
    /// gives false.
    /// </summary>
    public bool DoLeftAndRightComboBoxValuesMatch(string featureValueIDToMatch = null)
    {
        var result = false;
        if (featureValueIDToMatch == null)
        {
            result = (LeftComboBoxValue?.FeatureValue?.FeatureValueId == RightComboBoxValue?.FeatureValue?.FeatureValueId);
        }
        else
        {
            if (LeftComboBoxValue?.FeatureValue?.FeatureValueId == featureValueIDToMatch || RightComboBoxValue?.FeatureValue?.FeatureValueId == featureValueIDToMatch)
            {
                result = (LeftComboBoxValue?.FeatureValue?.FeatureValueId == RightComboBoxValue?.FeatureValue.FeatureValueId);
            }
        }
        return result;
    }

    /// <summary>
    /// Detaches, stops and drops the hover timer, so an old tick cannot fire and the next
    /// StartMovie builds a fresh timer.
    /// </summary>
    public void DisposeTimer()
    {
        if (PlayMovieTimer != null)
        {
            PlayMovieTimer.Tick -= OnPlayMovieTimerTick;
            PlayMovieTimer.Stop();
            PlayMovieTimer = null;
        }
    }
    #endregion
    #region Private Methods
    /// <summary>
    /// Fires once per hover: reports the stored side and that side's feature ID, then stops the
    /// timer.
    /// </summary>
    private void OnPlayMovieTimerTick(object sender, EventArgs e)
    {
        MouseEnter?.Invoke(new MouseCallbackArgs(_MovieEarSide, _MovieEarSide == EarSide.Right ? _RightMelodyFeature.FeatureID : _LeftMelodyFeature.FeatureID));
        PlayMovieTimer.Stop();
    }

    /// <summary>
    /// Restarts hover timing by discarding any existing timer and starting a new 333 ms one, so the
    /// callback runs only if the pointer stays that long. A null side does nothing.
    /// </summary>
    private void StartMovie(EarSide? es)
    {
        if(es.HasValue)
        {
            DisposeTimer();

            PlayMovieTimer = new DispatcherTimer();
            PlayMovieTimer.Interval = TimeSpan.FromMilliseconds(333.0);
            PlayMovieTimer.Tick += OnPlayMovieTimerTick;
            _MovieEarSide = es.Value;
            PlayMovieTimer.Start();
        }
    }

    /// <summary>
    /// Stops a pending hover. The leave callback runs only while a timer object exists, so after
    /// DisposeTimer it is not called.
    /// </summary>
    private void StopMovie(EarSide? es)
    {
        PlayMovieTimer?.Stop();
        if (PlayMovieTimer != null && es.HasValue && MouseLeave != null)
        {
            MouseLeave(es.Value);
            PlayMovieTimer.Tick -= OnPlayMovieTimerTick;
        }
    }

    private DispatcherTimer PlayMovieTimer
    {
        get;
        set;
    }

    /// <summary>
    /// Loads the requested side, or both, from their features. Enumeration features fill the combo
    /// box and select the current value. Boolean features set on/off from their value. Int and
    /// MELODY features set the slider range from DBMin and DBMax and read the volume from the
    /// instrument, with 0 meaning off. Sides without a feature are skipped.
    /// </summary>
    private void GetFeatureValues(EarSide side = EarSide.Both)
    {
        if(side == EarSide.Both || side == EarSide.Left)
        {
            if (_LeftMelodyFeature != null)
            {
                switch (_LeftMelodyFeature.DataType)
                {
                    case FeatureDataType.EnumerationList:
                        {
                            var ftr = _LeftMelodyFeature as Feature;
                            // Each value view model is flagged when CROS/BiCROS is enabled and
                            // this side is the transmitter.
                            _LeftComboBoxVMMaster = new List<FeatureValueViewModel>(ftr.FeatureValues.Select(x => new FeatureValueViewModel(StringService, x, _CrosHandler.CrosBiCrosEnabled() && _CrosHandler.TxSide == EarSide.Left)).ToList());
                            // Clearing first makes the selection below count as a change even when
                            // the ID is unchanged, so the delay is recomputed. Outside
                            // initialization, the selected value is also written back to the
                            // instrument. Once NotifyComboBoxValueChanged is true, both steps
                            // raise ButtonPressSelectionChanged.
                            LeftComboBoxValue = null;
                            LeftComboBoxItems = new ObservableCollection<FeatureValueViewModel>(_LeftComboBoxVMMaster);
                            LeftComboBoxItems.ToList().ForEach(x => { x.IsAvailable = true; });
                            IsLeftComboBox = true;
                            IsVolumeControl = false;
                            IsLeftSideOnlyOnOffFeature = false;
                            // When no item matches, or the feature has no current value, the
                            // selection stays empty.
                            LeftComboBoxValue = LeftComboBoxItems.FirstOrDefault(x => x?.FeatureValue?.FeatureValueId == (ftr?.FeatureValue as FeatureValue)?.FeatureValueId);
                        }
                        break;
                    case FeatureDataType.Boolean:
                        IsLeftComboBox = false;
                        IsVolumeControl = false;
                        IsLeftSideOnlyOnOffFeature = true;
                        // A null feature value counts as off.
                        IsLeftSideOn = _LeftMelodyFeature.FeatureValue != null ? (bool)_LeftMelodyFeature.FeatureValue : false;
                        break;
                    case FeatureDataType.Int:
                    case FeatureDataType.MELODY:
                        _LeftVolumeLimits = new BeepVolumeLimits((_LeftMelodyFeature as IMelodyFeature).DBMin, (_LeftMelodyFeature as IMelodyFeature).DBMax);
                        IsLeftComboBox = false;
                        IsVolumeControl = true;
                        IsLeftSideOnlyOnOffFeature = false;
                        MaximumVolumeLeft = (_LeftMelodyFeature as IMelodyFeature).DBMax;
                        MinimumVolumeLeft = (_LeftMelodyFeature as IMelodyFeature).DBMin;
                        // Convert.ToInt32 turns a null result into 0, so a missing handler or
                        // missing value reads as off.
                        VolumeLeft = Convert.ToInt32(_Features?.GetHiFeatureValue(EarSide.Left, _LeftMelodyFeature.FeatureID), CultureInfo.InvariantCulture);
                        // For example, an instrument value of 0 switches the side off, while a
                        // value such as 4 leaves it on.
                        if(_VolumeLeft == DB_OFF)
                        {
                            IsLeftSideOn = false;
                        }
                        else
                        {
                            IsLeftSideOn = true;
                        }

                        // In a CROS fitting where this side's product is the transmitter, the
                        // other side's on state is made to follow this side.
                        if (_Session.LeftActiveProduct.CrosBiCrosMode == CrosBiCrosModes.Transmitter && _Session.FittingType == FittingTypes.CROS)
                        {
                            IsRightSideOn = IsLeftSideOn;
                        }
                        break;
                }
            }
        }
        if (side == EarSide.Both || side == EarSide.Right)
        {
            if (_RightMelodyFeature != null)
            {
                if(_RightMelodyFeature.DataType == FeatureDataType.EnumerationList)
                {
                    var ftr = _RightMelodyFeature as Feature;
                    _RightComboBoxVMMaster = new List<FeatureValueViewModel>(ftr.FeatureValues.Select(x => new FeatureValueViewModel(StringService, x, _CrosHandler.CrosBiCrosEnabled() && _CrosHandler.TxSide == EarSide.Right)).ToList());
                    RightComboBoxValue = null;
                    RightComboBoxItems = new ObservableCollection<FeatureValueViewModel>(_RightComboBoxVMMaster);
                    RightComboBoxItems.ToList().ForEach(x => { x.IsAvailable = true; });
                    IsRightComboBox = true;
                    IsVolumeControl = false;
                    IsRightSideOnlyOnOffFeature = false;
                    RightComboBoxValue = RightComboBoxItems.FirstOrDefault(x => x?.FeatureValue?.FeatureValueId == (ftr?.FeatureValue as FeatureValue)?.FeatureValueId);
                }
                if(_RightMelodyFeature.DataType == FeatureDataType.Boolean)
                {
                    IsRightComboBox = false;
                    IsVolumeControl = false;
                    IsRightSideOnlyOnOffFeature = true;
                    IsRightSideOn = _RightMelodyFeature.FeatureValue != null ? (bool)_RightMelodyFeature.FeatureValue : false;
                }
                // The melody intensity and volume types are both MELODY, handled on both
                // sides alike.
                if(_RightMelodyFeature.DataType == FeatureDataType.Int ||
                    _RightMelodyFeature.DataType == FeatureDataType.MELODY)
                {
                    _RightVolumeLimits = new Common.BeepVolumeLimits((_RightMelodyFeature as IMelodyFeature).DBMin, (_RightMelodyFeature as IMelodyFeature).DBMax);
                    IsRightComboBox = false;
                    IsVolumeControl = true;
                    IsRightSideOnlyOnOffFeature = false;
                    MaximumVolumeRight = (_RightMelodyFeature as IMelodyFeature).DBMax;
                    MinimumVolumeRight = (_RightMelodyFeature as IMelodyFeature).DBMin;
                    VolumeRight = Convert.ToInt32(_Features?.GetHiFeatureValue(EarSide.Right, _RightMelodyFeature.FeatureID), CultureInfo.InvariantCulture);
                    if (_VolumeRight == DB_OFF)
                    {
                        IsRightSideOn = false;
                    }
                    else
                    {
                        IsRightSideOn = true;
                    }
                    if (_Session.RightActiveProduct.CrosBiCrosMode == CrosBiCrosModes.Transmitter && _Session.FittingType == FittingTypes.CROS)
                    {
                        IsLeftSideOn = IsRightSideOn;
                    }
                }
            }
        }
        // Selection events are enabled from here on, so only selections made before the first call
        // finishes are silent.
        NotifyComboBoxValueChanged = true;
    }

    /// <summary>
    /// A side can preview a sound only if its feature is a melody feature with a command. In that
    /// case the play command is created with a can-execute check; otherwise it stays null.
    /// </summary>
    private void InitPlaySoundStatus()
    {
        IsLeftPlaySoundAvailable = (LeftMelodyFeature as IMelodyFeature)?.Command != null;
        if (IsLeftPlaySoundAvailable)
        {
            PlayLeftSideMelodyCommand = new DelegateCommand(() => OnPlayLeftSideMelody().Await(), CanPlayLeftSideMelody);
        }

        IsRightPlaySoundAvailable = (RightMelodyFeature as IMelodyFeature)?.Command != null;
        if (IsRightPlaySoundAvailable)
        {
            PlayRightSideMelodyCommand = new DelegateCommand(() => OnPlayRightSideMelody().Await(), CanPlayRightSideMelody);
        }
    }

    /// <summary>
    /// Delegates to the toggle, so the same button both starts and stops the preview.
    /// </summary>
    private Task OnPlayLeftSideMelody()
    {
        return TogglePlayLeftSideMelody();
    }

    /// <summary>
    /// Works as play/stop: stops when the left side is already playing, otherwise plays. The
    /// delayed activation sound uses the first child's combo delay (for example Seconds10 gives
    /// 10000), and other sounds use 2000. Without a sound ID nothing happens.
    /// </summary>
    private async Task TogglePlayLeftSideMelody()
    {
        if (!string.IsNullOrEmpty(LeftSoundID))
        {
            if (IsLeftSidePlaying)
            {
                await _SoundManager.Left.Stop(LeftSoundID).ConfigureAwait(false);
            }
            else
            {
                if (LeftSoundID == "DelayedActivation")
                {
                    await _SoundManager.Left.Play(LeftSoundID, Notifications[0].LeftComboBoxDelaySeconds).ConfigureAwait(false);
                }
                else
                {
                    await _SoundManager.Left.Play(LeftSoundID, 2000).ConfigureAwait(false);
                }
            }
        }
    }

    private Task OnPlayRightSideMelody()
    {
        return TogglePlayRightSideMelody();
    }

    /// <summary>
    /// Right-side counterpart of TogglePlayLeftSideMelody, with the same stop-or-play choice and
    /// the same durations.
    /// </summary>
    private async Task TogglePlayRightSideMelody()
    {
        if (!string.IsNullOrEmpty(RightSoundID))
        {
            if (IsRightSidePlaying)
            {
                await _SoundManager.Right.Stop(RightSoundID).ConfigureAwait(false);
            }
            else
            {
                if (RightSoundID == "DelayedActivation")
                {
                    await _SoundManager.Right.Play(RightSoundID, Notifications[0].RightComboBoxDelaySeconds).ConfigureAwait(false);
                }
                else
                {
                    await _SoundManager.Right.Play(RightSoundID, 2000).ConfigureAwait(false);
                }
            }
        }
    }

    /// <summary>
    /// Completing a slider drag writes the dragged side's volume. A null side does nothing in
    /// SetSliderFeatureValue.
    /// </summary>
    private void InitThumbDragCompletedCommand()
    {
        OnThumbDragCompleted = new DelegateCommand<EarSide?>(c => ExecuteThumbDragCompleted(c).Await());
    }

    private Task ExecuteThumbDragCompleted(EarSide? side)
    {
        return SetSliderFeatureValue(side);
    }

    /// <summary>
    /// Sends an on/off change of one side to the instrument and to related items; non-monaural
    /// sides throw. Switching a side off stops any running melody on a connected product, and the
    /// play command is re-evaluated either way. Outside initialization, the feature is written,
    /// children and non-UI features follow, and parent volumes are synchronized; wireless children
    /// then update their parent.
    /// </summary>
    private async Task HandleTurnOnOffSide(EarSide side, bool value)
    {
        if (side.IsMonaural())
        {
            if (!value)
            {
                if ((side == EarSide.Left && (_Session.LeftActiveProduct?.IsConnected ?? false)) || (side == EarSide.Right && (_Session.RightActiveProduct?.IsConnected ?? false)))
                {
                    await (_Features?.StopMelodyAsync(side) ?? Task.CompletedTask);
                }
            }
            switch (side)
            {
                case EarSide.Left:
                    PlayLeftSideMelodyCommand?.RaiseCanExecuteChanged();
                    break;
                case EarSide.Right:
                    PlayRightSideMelodyCommand?.RaiseCanExecuteChanged();
                    break;
            }
            if (!IsInitializing)
            {
                var feature = side == EarSide.Left ? _LeftMelodyFeature : _RightMelodyFeature;
                if (feature != null)
                {
                    if (feature.DataType == FeatureDataType.Boolean)
                    {
                        await SetFeatureOnHI(side, feature.FeatureID, value);
                    }
                    if (feature.DataType == FeatureDataType.Int)
                    {
                        // Switching on a side that is not the CROS transmitter restores its
                        // volume: SetVolumeForSide picks the instrument value or the feature
                        // default, and that value is written. Switching off, or any change on the
                        // transmitter side, writes volume 0.
                        if (value && side != _CrosHandler.TxSide)
                        {
                            SetVolumeForSide(side);
                            await SetFeatureOnHI(side, feature.FeatureID, side == EarSide.Right ? _VolumeRight : _VolumeLeft);
                        }
                        else
                        {
                            await SetFeatureVolumeToOffForSide(side);
                        }
                    }
                }
                // Children follow first, then the non-UI features are written.
                TurnChildrenOnOffForSide(side, value);
                await HandleTurnOnOffNonUIFeatures(side, value);

                // For a side with its own control and at least one child, switching on takes the
                // first Int child's volume.
                if ((side == EarSide.Left && LeftHasAControl) || (side == EarSide.Right && RightHasAControl))
                {
                    if ((Notifications?.Count).GetValueOrDefault() > 0)
                    {
                        if (value)
                        {
                            SyncParentWithFirstChildVolume(side);
                        }
                    }
                    switch (side)
                    {
                        case EarSide.Left:
                            // When non-UI features exist, the volume is reset to the first Int
                            // one's default when switching on, or to 0 when switching off. A
                            // default that cannot be converted gives 0. This replaces the volume
                            // HandleTurnOnOffNonUIFeatures may have set.
                            if ((LeftSideNonUIFeatures?.Count).GetValueOrDefault() > 0)
                            {
                                var volumeFeature = LeftSideNonUIFeatures.FirstOrDefault(x => x.DataType == FeatureDataType.Int);
                                if (volumeFeature != null)
                                {
                                    var melodyFeature = volumeFeature as MelodyFeature;
                                    try
                                    {
                                        VolumeLeft = value ? Convert.ToInt32(melodyFeature.DefaultFeatureValue, CultureInfo.InvariantCulture) : 0;
                                    }
                                    catch (InvalidCastException)
                                    {
                                        VolumeLeft = 0;
                                    }
                                }
                            }
                            break;
                        case EarSide.Right:
                            if ((RightSideNonUIFeatures?.Count).GetValueOrDefault() > 0)
                            {
                                var volumeFeature = RightSideNonUIFeatures.FirstOrDefault(x => x.DataType == FeatureDataType.Int);
                                if (volumeFeature != null)
                                {
                                    var melodyFeature = volumeFeature as MelodyFeature;
                                    try
                                    {
                                        VolumeRight = value ? Convert.ToInt32(melodyFeature.DefaultFeatureValue, CultureInfo.InvariantCulture) : 0;
                                    }
                                    catch (InvalidCastException)
                                    {
                                        VolumeRight = 0;
                                    }
                                }
                            }
                            break;
                    }
                }
                // A volume-control parent takes its first Int child's volume again when switched
                // on, overriding the defaults applied above.
                if (IsVolumeControl && _IsParent)
                {
                    if (value)
                    {
                        SyncParentWithFirstChildVolume(side);
                    }
                }
            }
            // Runs even during initialization. A wireless child being switched off leaves its
            // parent's side on only while some sibling on that side is still on, and then the
            // parent's preview sound ID is refreshed.
            if (ItemType == StandardBeepsItemType.Wireless && !IsParent && _Parent != null)
            {
                if (!value)
                {
                    if (side == EarSide.Left && _Parent.IsLeftSideOn)
                    {
                        _Parent.IsLeftSideOn = _Parent.Notifications?.Any(i => i.IsLeftSideOn) ?? false;
                    }
                    else if (side == EarSide.Right && _Parent.IsRightSideOn)
                    {
                        _Parent.IsRightSideOn = _Parent.Notifications?.Any(i => i.IsRightSideOn) ?? false;
                    }
                }
                RefreshWirelessNotificationEnabledSoundId(side);
            }
        }
        else
        {
            ThrowNotMonauralException(nameof(HandleTurnOnOffSide));
        }
    }

    /// <summary>
    /// Acts only when the parent's side is on. It replaces the parent's sound ID with the command
    /// of its first enabled child that has an Int melody feature with a command. An empty result or
    /// an equal ID leaves the parent unchanged.
    /// </summary>
    private void RefreshWirelessNotificationEnabledSoundId(EarSide side)
    {
        if (side == EarSide.Left && _Parent.IsLeftSideOn)
        {
            var leftSoundID = GetWirelessNotificationEnabledSoundId(EarSide.Left, _Parent);
            if (!string.IsNullOrEmpty(leftSoundID) && !string.Equals(_Parent.LeftSoundID, leftSoundID))
            {
                _Parent.LeftSoundID = leftSoundID;
            }
        }
        else if (side == EarSide.Right && _Parent.IsRightSideOn)
        {
            var rightSoundID = GetWirelessNotificationEnabledSoundId(EarSide.Right, _Parent);
            if (!string.IsNullOrEmpty(rightSoundID) && !string.Equals(_Parent.RightSoundID, rightSoundID))
            {
                _Parent.RightSoundID = rightSoundID;
            }
        }
    }

    /// <summary>
    /// Finds the first enabled child on the side whose feature is Int and has a command, copies the
    /// parent's volume into that child, and returns the child's command. Copying the volume starts
    /// a write through the child's OnPropertyChanged. Returns an empty string for Both, a null
    /// parent, or no such child.
    /// </summary>
    private string GetWirelessNotificationEnabledSoundId(EarSide side, StandardBeepItemViewModel parent)
    {
        var result = string.Empty;
        if (!side.IsMonaural() || parent == null) return result;

        if (side == EarSide.Left)
        {
            var child = parent.Notifications.FirstOrDefault(x => x.LeftMelodyFeature != null && x.LeftMelodyFeature.DataType == FeatureDataType.Int && (x.LeftMelodyFeature as IMelodyFeature).Command != null && x.IsLeftSideEnabled);
            if (child != null)
            {
                child.VolumeLeft = parent.VolumeLeft;
                result = (child.LeftMelodyFeature as IMelodyFeature)?.Command;
            }
        }
        else if (side == EarSide.Right)
        {
            var child = parent.Notifications.FirstOrDefault(x => x.RightMelodyFeature != null && x.RightMelodyFeature.DataType == FeatureDataType.Int && (x.RightMelodyFeature as IMelodyFeature).Command != null && x.IsRightSideEnabled);
            if (child != null)
            {
                child.VolumeRight = parent.VolumeRight;
                result = (child.RightMelodyFeature as IMelodyFeature)?.Command;
            }
        }

        return result;
    }

    /// <summary>
    /// Copies into this item the volume of the first child whose feature on that side is Int;
    /// nothing changes when no such child exists. The type test only excludes null entries. Both
    /// throws.
    /// </summary>
    private void SyncParentWithFirstChildVolume(EarSide side)
    {
        if (side.IsMonaural())
        {
            StandardBeepItemViewModel firstChild = null;
            if (side == EarSide.Left)
            {
                firstChild = Notifications.FirstOrDefault(x => x is StandardBeepItemViewModel sbivm && sbivm.LeftMelodyFeature?.DataType == FeatureDataType.Int);
                if (firstChild != null)
                {
                    VolumeLeft = firstChild.VolumeLeft;
                }
            }
            if (side == EarSide.Right)
            {
                firstChild = Notifications.FirstOrDefault(x => x is StandardBeepItemViewModel sbivm && sbivm.RightMelodyFeature?.DataType == FeatureDataType.Int);
                if (firstChild != null)
                {
                    VolumeRight = firstChild.VolumeRight;
                }
            }
        }
        else
        {
            ThrowNotMonauralException(nameof(SyncParentWithFirstChildVolume));
        }
    }

    /// <summary>
    /// Only parents act. Each child gets the side's on, enabled and check box flags, and each
    /// child's own on change then runs its HandleTurnOnOffSide.
    /// </summary>
    private void TurnChildrenOnOffForSide(EarSide side, bool value)
    {
        if (side.IsMonaural())
        {
            if (_IsParent)
            {
                foreach (var child in Notifications)
                {
                    switch (side)
                    {
                        case EarSide.Left:
                            child.IsLeftSideOn = value;
                            child.IsLeftSideEnabled = value;
                            child.IsLeftSideCheckBoxEnabled = value;
                            break;
                        case EarSide.Right:
                            child.IsRightSideOn = value;
                            child.IsRightSideEnabled = value;
                            child.IsRightSideCheckBoxEnabled = value;
                            break;
                    }
                }
            }
        }
        else
        {
            ThrowNotMonauralException(nameof(TurnChildrenOnOffForSide));
        }
    }

    /// <summary>
    /// Boolean non-UI features receive the new on value and are written. Int ones are rewritten
    /// with their stored value. A volume-control parent then takes the first Int feature's value as
    /// its slider volume.
    /// </summary>
    private async Task HandleTurnOnOffNonUIFeatures(EarSide side, object value)
    {
        if (side.IsMonaural())
        {
            var ftrs = side == EarSide.Right ? RightSideNonUIFeatures : LeftSideNonUIFeatures;
            if ((ftrs?.Count).GetValueOrDefault() > 0)
            {
                foreach (var ftr in ftrs)
                {
                    if (ftr.DataType == FeatureDataType.Boolean)
                    {
                        ftr.FeatureValue = value;
                        await SetFeatureOnHI(side, ftr.FeatureID, ftr.FeatureValue);
                    }
                    if (ftr.DataType == FeatureDataType.Int)
                    {
                        var melodyFeature = ftr as IMelodyFeature;
                        await SetFeatureOnHI(side, ftr.FeatureID, melodyFeature.FeatureValue);
                    }
                }
                if (IsVolumeControl && _IsParent)
                {
                    var volumeFeature = ftrs.FirstOrDefault(x => x.DataType == FeatureDataType.Int);
                    if (volumeFeature != null)
                    {
                        switch (side)
                        {
                            case EarSide.Left:
                                VolumeLeft = Convert.ToInt32(volumeFeature.FeatureValue, CultureInfo.InvariantCulture);
                                break;
                            case EarSide.Right:
                                VolumeRight = Convert.ToInt32(volumeFeature.FeatureValue, CultureInfo.InvariantCulture);
                                break;
                        }
                    }
                }
            }
        }
        else
        {
            ThrowNotMonauralException(nameof(HandleTurnOnOffNonUIFeatures));
        }
    }
    /// <summary>
    /// Sets the slider to 0 and writes 0 to this side's feature, keeping the in-memory feature
    /// value equal. When the side is off, the slider change skips the feature write in
    /// SetSliderFeatureValue but still zeroes the Int non-UI features.
    /// </summary>
    private async Task SetFeatureVolumeToOffForSide(EarSide side)
    {
        if (side.IsMonaural())
        {
            switch (side)
            {
                case EarSide.Left:
                    VolumeLeft = 0;
                    await SetFeatureOnHI(side, _LeftMelodyFeature.FeatureID, VolumeLeft);
                    _LeftMelodyFeature.FeatureValue = VolumeLeft;
                    break;
                case EarSide.Right:
                    VolumeRight = 0;
                    await SetFeatureOnHI(side, _RightMelodyFeature.FeatureID, VolumeRight);
                    _RightMelodyFeature.FeatureValue = VolumeRight;
                    break;
            }
        }
        else
        {
            ThrowNotMonauralException(nameof(SetFeatureVolumeToOffForSide));
        }
    }

    /// <summary>
    /// Refreshes the volume from the instrument first, then chooses between it and the feature
    /// default through GetCurrentOrDefaultValue. A value that cannot be converted falls back to the
    /// slider minimum.
    /// </summary>
    private void SetVolumeForSide(EarSide side)
    {
        SyncWithDomain(side);

        if (side.IsMonaural())
        {
            switch (side)
            {
                case EarSide.Left:
                    try
                    {
                        VolumeLeft = GetCurrentOrDefaultValue(LeftMelodyFeature as MelodyFeature);
                    }
                    catch (InvalidCastException)
                    {
                        VolumeLeft = MinimumVolumeLeft;
                    }
                    break;
                case EarSide.Right:
                    try
                    {
                        VolumeRight = GetCurrentOrDefaultValue(RightMelodyFeature as MelodyFeature);
                    }
                    catch (InvalidCastException)
                    {
                        VolumeRight = MinimumVolumeRight;
                    }
                    break;
            }
        }
        else
        {
            ThrowNotMonauralException(nameof(SetVolumeForSide));
        }
    }

    /// <summary>
    /// Returns the current volume unless it is 0 or below, or equals the default, in which case it
    /// returns the default. For example, current 0 with default 6 gives 6, and current 4 with
    /// default 6 gives 4.
    /// </summary>
    private int GetCurrentOrDefaultValue(MelodyFeature melodyFeature)
    {
        var volume = Convert.ToInt32(melodyFeature.FeatureValue, CultureInfo.InvariantCulture);
        var defaultValue = Convert.ToInt32(melodyFeature.DefaultFeatureValue, CultureInfo.InvariantCulture);
        if (volume <= 0 || volume == defaultValue)
        {
            return defaultValue;
        }

        return volume;
    }

    /// <summary>
    /// Shared guard for the per-side helpers when they receive EarSide.Both or another non-monaural
    /// value.
    /// </summary>
    private void ThrowNotMonauralException(string methodName)
    {
        throw new Exception($"{methodName} EarSide must be monaural");
    }

    /// <summary>
    /// Marks each side that has a feature as on, connected, enabled and check-box enabled.
    /// Connected is stored only if that side's has-control flag is already true.
    /// </summary>
    private void InitSides()
    {
        if (RightMelodyFeature != null)
        {
            IsRightSideOn = true;
            IsRightSideConnected = true;
            IsRightSideEnabled = true;
            IsRightSideCheckBoxEnabled = true;
        }
        if (LeftMelodyFeature != null)
        {
            IsLeftSideOn = true;
            IsLeftSideConnected = true;
            IsLeftSideEnabled = true;
            IsLeftSideCheckBoxEnabled = true;
        }
    }

    /// <summary>
    /// Reads the instrument value of the side's feature into both the slider and the in-memory
    /// feature, with a null reading counted as 0. Without a features handler nothing changes.
    /// </summary>
    private void SyncWithDomain(EarSide side)
    {
        if (_Features == null) 
            return;

        var volume = Convert.ToInt32(_Features.GetHiFeatureValue(side, side == EarSide.Left ? _LeftMelodyFeature.FeatureID : _RightMelodyFeature.FeatureID) ?? 0, CultureInfo.InvariantCulture);

        switch (side)
        {
            case EarSide.Left:
                VolumeLeft = volume;
                _LeftMelodyFeature.FeatureValue = VolumeLeft;
                break;
            case EarSide.Right:
                VolumeRight = volume;
                _RightMelodyFeature.FeatureValue = VolumeRight;
                break;
        }
    }

    /// <summary>
    /// Single path for instrument writes: skipped while initializing, otherwise the value is set
    /// and the session is synchronized with the device. Failures are logged and not rethrown, so
    /// callers continue as if the write succeeded.
    /// </summary>
    private async Task SetFeatureOnHI(EarSide side, string featureID, object value)
    {
        if (IsInitializing)
            return;

        try
        {
            _Features?.SetInstrumentFeature(side, featureID, value, true);
            await _Session.SynchronizeWithDevice();
        }
        catch (Exception e)
        {
            CyveZoLogger.Instance.LogException(e);
        }
    }

    /// <summary>
    /// True only for the long volume-down press feature, on a side where the session reports the up
    /// and down long presses as synchronized.
    /// </summary>
    private bool HasSynchedUpDownLongButtonPush(EarSide side, string featureID)
    {
        return !string.IsNullOrEmpty(featureID) && string.Equals(featureID, "Os.VolumeDownLongEvent") && _Session.HasSynchronizedUpDownLongButtonPush(side);
    }

    /// <summary>
    /// The left play command is enabled only while the left product is connected, the feature has a
    /// sound command and the left side is on. HandleTurnOnOffSide re-evaluates it on every on/off
    /// change.
    /// </summary>
    private bool CanPlayLeftSideMelody()
    {
        var result = false;
        if (_Session?.LeftActiveProduct?.IsConnected is true)
        {
            if ((LeftMelodyFeature as IMelodyFeature)?.Command != null)
            {
                result = IsLeftSideOn;
            }
        }
        return result;
    }

    /// <summary>
    /// Right-side counterpart of CanPlayLeftSideMelody, using the right product and the right on
    /// state.
    /// </summary>
    private bool CanPlayRightSideMelody()
    {
        var result = false;
        if (_Session?.RightActiveProduct?.IsConnected is true)
        {
            if ((RightMelodyFeature as IMelodyFeature)?.Command != null)
            {
                result = IsRightSideOn;
            }
        }
        return result;
    }

    /// <summary>
    /// Stores the sound manager and subscribes to each side's start and stop events, skipping any
    /// side the manager lacks. Dispose removes these handlers.
    /// </summary>
    private void SetupSoundManager(BeepsVCSoundServiceManager soundManager)
    {
        _SoundManager = soundManager;

        if (_SoundManager?.Left != null)
        {
            _SoundManager.Left.StartedPlaying += OnLeftSideStartedPlaying;
            _SoundManager.Left.StoppedPlaying += OnLeftSideStoppedPlaying;
        }
        if (_SoundManager?.Right != null)
        {
            _SoundManager.Right.StartedPlaying += OnRightSideStartedPlaying;
            _SoundManager.Right.StoppedPlaying += OnRightSideStoppedPlaying;
        }
    }

    /// <summary>
    /// Runs the action at once when already on the UI thread; otherwise it is queued there without
    /// waiting. Application.Current must exist.
    /// </summary>
    private void RunOnUIThread(Action action, DispatcherPriority priority = DispatcherPriority.Send)
    {
        if (action != null)
        {
            if (Application.Current.Dispatcher.CheckAccess())
            {
                action.Invoke();
            }
            else
            {
                Application.Current.Dispatcher.BeginInvoke(action, priority);
            }
        }
    }

    /// <summary>
    /// Several items share the manager, so only events carrying this item's sound ID mark it as
    /// playing. The check is repeated when the queued action runs.
    /// </summary>
    private void OnLeftSideStartedPlaying(object sender, BeepsVCSoundEventArgs e)
    {
        if (e.ID == LeftSoundID)
        {
            RunOnUIThread(() => { IsLeftSidePlaying = e.ID == LeftSoundID; });
        }
    }

    /// <summary>
    /// Any stop event on the left side clears the flag, whatever sound ID it carries.
    /// </summary>
    private void OnLeftSideStoppedPlaying(object sender, BeepsVCSoundEventArgs e)
    {
        RunOnUIThread(() => { IsLeftSidePlaying = false; });
    }

    /// <summary>
    /// Right-side counterpart: only this item's right sound ID marks it as playing.
    /// </summary>
    private void OnRightSideStartedPlaying(object sender, BeepsVCSoundEventArgs e)
    {
        if (e.ID == RightSoundID)
        {
            RunOnUIThread(() => { IsRightSidePlaying = e.ID == RightSoundID; });
        }
    }

    /// <summary>
    /// Any stop event on the right side clears the flag.
    /// </summary>
    private void OnRightSideStoppedPlaying(object sender, BeepsVCSoundEventArgs e)
    {
        RunOnUIThread(() => { IsRightSidePlaying = false; });
    }

    /// <summary>
    /// Takes each side's sound ID from its own melody feature's command. When the item has no
    /// melody feature on a side, it looks for the first child with an Int melody feature and a
    /// command. A side with neither keeps its previous ID.
    /// </summary>
    private void CacheSoundIDs()
    {
        var left = LeftMelodyFeature as IMelodyFeature;
        if (left is null)
        {
            var leftChild = Notifications.FirstOrDefault(x => x.LeftMelodyFeature != null && x.LeftMelodyFeature.DataType == FeatureDataType.Int && (x.LeftMelodyFeature as IMelodyFeature).Command != null);
            if (leftChild != null)
            {
                left = leftChild.LeftMelodyFeature as IMelodyFeature;
                LeftSoundID = left?.Command;
            }
        }
        else
        {
            LeftSoundID = left.Command;
        }

        var right = RightMelodyFeature as IMelodyFeature;
        if (right is null)
        {
            var rightChild = Notifications.FirstOrDefault(x => x.RightMelodyFeature != null && x.RightMelodyFeature.DataType == FeatureDataType.Int && (x.RightMelodyFeature as IMelodyFeature).Command != null);
            if (rightChild != null)
            {
                right = rightChild.RightMelodyFeature as IMelodyFeature;
                RightSoundID = right?.Command;
            }
        }
        else
        {
            RightSoundID = right.Command;
        }
    }
    #endregion
}
