/*
 * Builds the TSG screen's view model from a TsgToolModel. It creates one SideTsgViewModel per ear
 * from the model's side models, listens to their property changes, and recomputes shared state
 * such as copy-button visibility and stereo eligibility. When the model reports all features dirty
 * for a side, that side's view model is re-initialized. The two copy commands copy natural-sound
 * settings from one side to the other. ReleaseManagedResources detaches from the model, disposes
 * it, and then disposes both side view models.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Common.Validation;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.UI.Support;
using CyveZo.Fuse.UI.Support.ViewModelSupport;
using CyveZo.Fuse.UI.Tsg.Models;
using System;
using System.Linq.Expressions;
using System.Windows;



namespace CyveZo.Fuse.UI.Tsg.ViewModels
{
    /// <summary>
    /// ViewModel for the TSG module
    /// </summary>
    /// <seealso cref="CyveZo.Fuse.UI.Support.ViewModelSupport.ViewModelBase" />
    /// <seealso cref="CyveZo.Fuse.UI.Tsg.Models.TsgToolModel"/>
    /// <seealso cref="CyveZo.Fuse.UI.Tsg.ViewModels.SideTsgViewModel"/>
    public class TsgToolViewModel : ViewModelBase
    {
        #region Constructors and Cleanup

        /// <summary>
        /// Used only to reject a null model in the constructor.
        /// </summary>
        private readonly ArgumentValidator _Validator = new ArgumentValidator();

        /// <summary>
        /// Initializes a new instance of the <see cref="TsgToolViewModel"/> class.
        /// </summary>
        /// <param name="stringServiceManager">reference to the <see cref="IStringServiceManager"/>.</param>
        /// <param name="model">The Tsg model.</param>
        /// <exception cref="System.ArgumentNullException">
        /// Thrown when any of the given parameters are null.
        /// </exception>
        public TsgToolViewModel(IStringServiceManager stringServiceManager, TsgToolModel model)
            : base(stringServiceManager)
        {
            _Validator.VerifyParamsNonNull(model);
            _Model = model;
            _Model.AllFeatureDirty += OnAllFeatureDirty;
            // Both side view models exist after this call. RaiseStereoEnable and the other members
            // dereference them without null checks.
            BuildChildViewModel(EarSide.BOTH_EARS);

            // Registers the string IDs declared in LocalStringIDs with the base view model's
            // string handling.
            AddStrings(typeof(LocalStringIDs));

            // Both commands can always execute. Whether the copy buttons are shown is controlled
            // by CopyNatSoundCanExecute.
            CopyNatSoundsToLeftSideCmd = new DelegateCommand(
                p => CopyNatSoundsToLeftSide(p),
                p => true);

            CopyNatSoundsToRightSideCmd = new DelegateCommand(
                p => CopyNatSoundsToRightSide(p),
                p => true);

            // Computes the initial stereo state; no child has raised anything yet, so the sender
            // is null.
            RaiseStereoEnable(null);
        }

        /// <summary>
        /// Detaches from and disposes the selected sides. The fields keep referencing the disposed
        /// instances.
        /// </summary>
        private void DisposeChildViewModel(EarSide side)
        {
            if (side == EarSide.RIGHT_EAR || side == EarSide.BOTH_EARS)
            {
                if (RightSideViewModel != null)
                {
                    RightSideViewModel.PropertyChanged -= SideViewModel_PropertyChanged;
                    RightSideViewModel.Dispose();
                }
            }

            if (side == EarSide.LEFT_EAR || side == EarSide.BOTH_EARS)
            {
                if (LeftSideViewModel != null)
                {
                    LeftSideViewModel.PropertyChanged -= SideViewModel_PropertyChanged;
                    LeftSideViewModel.Dispose();
                }
            }
        }

        /// <summary>
        /// Assigning through the properties attaches SideViewModel_PropertyChanged and raises
        /// PropertyChanged for each new child.
        /// </summary>
        private void BuildChildViewModel(EarSide side)
        {
            if (side == EarSide.RIGHT_EAR || side == EarSide.BOTH_EARS)
            {
                RightSideViewModel = new SideTsgViewModel(StringService, _Model.RightSideModel);
            }

            if (side == EarSide.LEFT_EAR || side == EarSide.BOTH_EARS)
            {
                LeftSideViewModel = new SideTsgViewModel(StringService, _Model.LeftSideModel);
            }
        }

        /// <summary>
        /// Re-initializes the affected side view models so they pick up the newly dirtied features.
        /// </summary>
        private void OnAllFeatureDirty(EarSide side)
        {
            if (side == EarSide.RIGHT_EAR || side == EarSide.BOTH_EARS)
            {
                RightSideViewModel.Initialize();
            }

            if (side == EarSide.LEFT_EAR || side == EarSide.BOTH_EARS)
            {
                LeftSideViewModel.Initialize();
            }
        }

        #endregion Constructors and Cleanup

        #region Properties and Commands

        /// <summary>
        /// Model of the current ViewModel
        /// </summary>
        internal TsgToolModel ToolModel
        {
            get { return _Model; }
        }

        #region TSG based properties

        // ReSharper disable once InconsistentNaming
        TsgToolModel _Model;

        // ReSharper disable once InconsistentNaming
        private SideTsgViewModel _RightSideViewModel;

        // ReSharper disable once InconsistentNaming
        private SideTsgViewModel _LeftSideViewModel;

        /// <summary>
        /// Gets or sets the right side view model.
        /// </summary>
        public SideTsgViewModel RightSideViewModel
        {
            get
            {
                return _RightSideViewModel;
            }
            set
            {
                // The reference check skips redundant work. The previous child is detached here
                // but not disposed.
                if (_RightSideViewModel != value)
                {
                    if (_RightSideViewModel != null)
                    {
                        _RightSideViewModel.PropertyChanged -= SideViewModel_PropertyChanged;
                    }

                    _RightSideViewModel = value;
                    _RightSideViewModel.PropertyChanged += SideViewModel_PropertyChanged;
                    RaisePropertyChanged(() => RightSideViewModel);
                }
            }
        }

        /// <summary>
        /// Gets or sets the left side view model.
        /// </summary>
        public SideTsgViewModel LeftSideViewModel
        {
            get
            {
                return _LeftSideViewModel;
            }
            set
            {
                // Same pattern as RightSideViewModel: the old child is detached and the new one
                // attached.
                if (_LeftSideViewModel != value)
                {
                    if (_LeftSideViewModel != null)
                    {
                        _LeftSideViewModel.PropertyChanged -= SideViewModel_PropertyChanged;
                    }

                    _LeftSideViewModel = value;
                    _LeftSideViewModel.PropertyChanged += SideViewModel_PropertyChanged;
                    RaisePropertyChanged(() => LeftSideViewModel);
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether copy <see cref="RightSideViewModel"/> to <see cref="LeftSideViewModel"/> or visa versa  can be executed.
        /// </summary>
        public Visibility CopyNatSoundCanExecute
        {
            get
            {
                // Visible only when both sides are in natural-sounds mode and both have TSG
                // enabled. For example, left in natural sounds with TSG off collapses the copy
                // buttons.
                if (!LeftSideViewModel.IsNaturalSounds ||
                    !RightSideViewModel.IsNaturalSounds ||
                    !LeftSideViewModel.TsgEnabled.Value ||
                    !RightSideViewModel.TsgEnabled.Value)
                {
                    return Visibility.Collapsed;
                }

                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Gets or sets the copy NatSounds to left side command.
        /// </summary>
        public DelegateCommand CopyNatSoundsToLeftSideCmd { get; set; }

        /// <summary>
        /// Gets or sets the copy NatSounds to right side command.
        /// </summary>
        public DelegateCommand CopyNatSoundsToRightSideCmd { get; set; }

        /// <summary>
        /// Copies the <see cref="RightSideViewModel"/> settings to <see cref="LeftSideViewModel"/>.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        public void CopyNatSoundsToLeftSide(object parameter)
        {
            // The right side is the source and the left side is overwritten.
            LeftSideViewModel.CopyFrom(RightSideViewModel);
        }

        /// <summary>
        /// Copies the <see cref="LeftSideViewModel"/> settings to <see cref="RightSideViewModel"/>.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        public void CopyNatSoundsToRightSide(object parameter)
        {
            // The left side is the source and the right side is overwritten.
            RightSideViewModel.CopyFrom(LeftSideViewModel);
        }

        /// <summary>
        /// Handles Side ViewModel PropertyChanged.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void SideViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // These changes can affect copy-button visibility, so CopyNatSoundCanExecute is
                // re-raised.
                case "IsNaturalSounds":
                case "IsTsgLinked":
                case "IsEnabled":
                    RaisePropertyChanged(() => CopyNatSoundCanExecute);
                    break;
                case "CheckStereoEnabled":
                    RaiseStereoEnable(sender);
                    break;
                case "IsTsgLinkEnabled":
                    // A link-enable change on one side tells the opposite side to re-evaluate TSG
                    // enabling, passing the sender's initializing flag.
                    if (sender == _RightSideViewModel)
                    {
                        _LeftSideViewModel.OnTsgEnabled("Value", _RightSideViewModel.IsInitializing);
                    }
                    else
                    {
                        _RightSideViewModel.OnTsgEnabled("Value", _LeftSideViewModel.IsInitializing);
                    }

                    break;
            }
        }


        #endregion TSG based properties

        private void RaiseStereoEnable(object sender)
        {
            var _IsStereoEnabled = false;
            // Stereo is allowed only when both sides share the same TSG kind and are either
            // standard, or natural sounds with the same selected sound ID. For example, matching
            // IDs give true, while different IDs or a null selection give false. The same result
            // is written to both sides.
            if (RightSideViewModel.IsStandardTSG == LeftSideViewModel.IsStandardTSG)
            {
                if (RightSideViewModel.IsStandardTSG ||
                    (RightSideViewModel.SelectedNatSound != null &&
                    LeftSideViewModel.SelectedNatSound != null &&
                    RightSideViewModel.SelectedNatSound.ID == LeftSideViewModel.SelectedNatSound.ID))
                    _IsStereoEnabled = true;
            }

            RightSideViewModel.IsStereoEnabled = _IsStereoEnabled;
            LeftSideViewModel.IsStereoEnabled = _IsStereoEnabled;
        }
        #endregion Properties and Commands

        /// <summary>
        /// The model handler is detached before the model is disposed, and the children are
        /// disposed last.
        /// </summary>
        protected override void ReleaseManagedResources()
        {
            _Model.AllFeatureDirty -= OnAllFeatureDirty;
            _Model.Dispose();
            DisposeChildViewModel(EarSide.BOTH_EARS);
        }

        /// <summary>
        /// String resource IDs registered through AddStrings in the constructor.
        /// </summary>
        public static class LocalStringIDs
        {
            //Header toolbar
            public const string AboutTinnitus = "5702";

            //TSG Label
            public const string LeftEar = "2914";
            public const string RightEar = "2913";

            //Hi Microphone
            public const string HiMicrophone = "5695";

            //Synchronize TSG
            public const string SynchronizeTsg = "6428";

            //Tooltip
            public const string TsgStandardNSHelpTitle = "8652";
            public const string SoundLevelAdjustmentItem = "8653";
            public const string Copy = "2915";
        }
    }
}
