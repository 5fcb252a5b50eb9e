/*
 * Backs the center panel shown between the two ears. It exposes a per-ear copy command, which is
 * enabled only when that ear's dirty flag is set. The command forwards the ear to the OnCopy
 * callback assigned by the owning view model, which also sets the dirty flags. During Initialize
 * it also builds the accuracy message once, from the fitting rule and the patient's age, and does
 * not refresh it later.
 */
using Prism.Commands;
using Prism.Events;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Theme.Interfaces;
using CyveZo.XPlatform.Common;
using System;
using System.Windows.Input;

namespace CyveZo.Fuse2.Pediatrics.ViewModels
{
    public class RECDREUGCenterViewModel : BaseViewModel, IRECDREUGCenterViewModel
    {
        /// <summary>
        /// String IDs registered through AddStrings in Initialize and looked up with GetString.
        /// </summary>
        public static class RunTimeStringIDs
        {
            public readonly static string AccuracyTitle = "10146";
            public readonly static string AccuracyMessage = "10147";
            public readonly static string AccuracyMessageParameterized = "10157";
            public readonly static string EnteredRight = "10315";
            public readonly static string EnteredLeft = "10316";
            public readonly static string Predicted = "10143";
            public readonly static string Copy = "5488";
            public readonly static string NAL_NL3 = "11436";
        }

        private readonly IEventAggregator _EventAggregator;
        private readonly IFittingAPISessionPropertiesHandler _SessionProperties;
        private readonly AgeFormatViewModel _AgeFormatViewModel;

        public IPediatricsContext PediatricContext { get; set; }

        private ObjectName _AccuracyMessageWithAgeObjectName;
        public ObjectName AccuracyMessageWithAgeObjectName
        {
            get { return _AccuracyMessageWithAgeObjectName; }
            private set { SetProperty(ref _AccuracyMessageWithAgeObjectName, value); }
        }

        private ICommand _CopyCommand;

        public ICommand CopyCommand
        {
            get { return _CopyCommand; }
            private set { SetProperty(ref _CopyCommand, value); }
        }

        private bool _IsRightDirty;

        public bool IsRightDirty
        {
            get { return _IsRightDirty; }
            set { SetProperty(ref _IsRightDirty, value); }
        }

        private bool _IsLeftDirty;

        public bool IsLeftDirty
        {
            get { return _IsLeftDirty; }
            set { SetProperty(ref _IsLeftDirty, value); }
        }

        /// <summary>
        /// Assigned by the owning view model; receives the ear whose data should be copied to the
        /// other ear.
        /// </summary>
        public Action<EarSide> OnCopy { get; set; }

        public RECDREUGCenterViewModel() : this(null, null, null, null, null){ }

        public RECDREUGCenterViewModel(IStringServiceManager stringServiceManager,
                                       ICyveZoDialogService cyvezoDialogService,
                                       IEventAggregator eventAggregator,
                                       IFittingAPISessionPropertiesHandler sessionProperties,
                                       AgeFormatViewModel ageFormatViewModel) : base(stringServiceManager, cyvezoDialogService)
        {
            _EventAggregator = eventAggregator;
            _SessionProperties = sessionProperties;
            _AgeFormatViewModel = ageFormatViewModel;
        }

        public override void Initialize()
        {
            if (!IsInitialized)
            {
                base.Initialize();

                AddStrings(typeof(RunTimeStringIDs));

                // Built once here; later changes to the patient or the fitting rule do not update
                // it.
                AccuracyMessageWithAgeObjectName = InitializeAgeMessage();

                // The command parameter is a nullable EarSide. ObservesProperty makes the command
                // re-query CanCopy whenever either dirty flag changes.
                CopyCommand = new DelegateCommand<EarSide?>(Copy, CanCopy)
                                .ObservesProperty(() => IsRightDirty)
                                .ObservesProperty(() => IsLeftDirty);

                IsInitialized = true;
            }
        }

        /// <summary>
        /// Guarded so that repeated Dispose calls reach base.Dispose only once after each
        /// Initialize.
        /// </summary>
        public override void Dispose()
        {
            if (IsInitialized)
            {
                IsInitialized = false;
                base.Dispose();
            }
        }

        /// <summary>
        /// Example: with parameter Right, IsRightDirty true and IsLeftDirty false, this returns
        /// true. For Left it returns false, and a null parameter always gives false.
        /// </summary>
        private bool CanCopy(EarSide? arg)
        {
            return arg.HasValue && ((arg.Value == EarSide.Right && IsRightDirty) ||
                                    (arg.Value == EarSide.Left && IsLeftDirty));
        }

        /// <summary>
        /// Forwards only Right or Left, and does nothing if OnCopy has not been assigned.
        /// </summary>
        private void Copy(EarSide? arg)
        {
            if (arg != null)
            {
                if (arg == EarSide.Right || arg == EarSide.Left)
                {
                    OnCopy?.Invoke(arg.Value);
                }
            }           
        }

        /// <summary>
        /// Chooses the message in three steps. Under the NAL-NL3 rule it uses that rule's text.
        /// Otherwise, when a patient is present and the age formatter returns text, it uses the
        /// parameterized accuracy text combined with that age text. In every other case it uses the
        /// generic accuracy message.
        /// </summary>
        private ObjectName InitializeAgeMessage()
        {
            if (_SessionProperties.IsFittingRuleNAL_NL3())
            {
                return GetString(RunTimeStringIDs.NAL_NL3);
            }

            ObjectName accuracyObjectName = null;
            if (_SessionProperties?.Patient != null)
            {
                int y;
                short m;
                // Fills the age in whole years and months and returns whether the patient counts
                // as a newborn. All three values go to the age formatter.
                var isNewborn = _SessionProperties.Patient.GetPatientAgeInYearsAndMonths(out y, out m);

                accuracyObjectName = _AgeFormatViewModel.GetText(y, m, isNewborn);

                if (accuracyObjectName != null)
                {
                    // Passes the parameterized accuracy text and the age text together to
                    // GetString, producing a message that includes the age.
                    accuracyObjectName = GetString(GetString(RunTimeStringIDs.AccuracyMessageParameterized), accuracyObjectName);
                }
            }
            if (accuracyObjectName == null)
            {
                accuracyObjectName = GetString(RunTimeStringIDs.AccuracyMessage);
            }            

            return accuracyObjectName;
        }
    }
}
