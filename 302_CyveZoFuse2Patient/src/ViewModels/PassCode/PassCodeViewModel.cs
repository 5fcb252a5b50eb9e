/*
 * View model for the settings page where the patient app's six-digit pass code is viewed and
 * changed. Initialization reads the current code from the session properties, splits it into one
 * bound property per box, and keeps a six-entry cache of the starting values. The cache lets Save
 * tell an edited code from the stored one. Edit only unlocks the boxes. Save joins the boxes and
 * sends the result back through the session properties. Close navigates back to the main system
 * content, and Dispose releases the wrapped Save command.
 */
using Prism.Commands;
using Prism.Regions;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.XPlatform.Logging.Interfaces;
using System;
using System.Collections.Generic;
using System.Security;

namespace CyveZo.Fuse2.Patient.ViewModels.PassCode
{
    public class PassCodeViewModel : BaseViewModel
    {
        #region Fields
        /// <summary>
        /// This is the cache value used when no valid stored code exists. It is not a digit, so any
        /// digit typed into a box counts as a change.
        /// </summary>
        private const string PASS_CODE_INITIAL_VALUE = "*";

        private readonly IRegionManager _RegionManager;
        private readonly ICyveZoLogger _Logger;
        private readonly IFittingAPISessionPropertiesHandler _SessionProperties;

        private string _PassCode1;
        private string _PassCode2;
        private string _PassCode3;
        private string _PassCode4;
        private string _PassCode5;
        private string _PassCode6;
        private bool _EnablePassCodeEntry;
        #endregion

        #region Properties
        public string PassCode1 { get => _PassCode1; set => SetProperty(ref _PassCode1, value); }
        public string PassCode2 { get => _PassCode2; set => SetProperty(ref _PassCode2, value); }
        public string PassCode3 { get => _PassCode3; set => SetProperty(ref _PassCode3, value); }
        public string PassCode4 { get => _PassCode4; set => SetProperty(ref _PassCode4, value); }
        public string PassCode5 { get => _PassCode5; set => SetProperty(ref _PassCode5, value); }
        public string PassCode6 { get => _PassCode6; set => SetProperty(ref _PassCode6, value); }
        public bool EnablePassCodeEntry { get => _EnablePassCodeEntry; set => SetProperty(ref _EnablePassCodeEntry, value); }
        public System.Windows.Input.ICommand EditCommand { get; private set; }
        public System.Windows.Input.ICommand SaveCommand { get; private set; }
        public System.Windows.Input.ICommand CloseCommand { get; private set; }
        #endregion

        /// <summary>
        /// The cache holds one entry per box, in box order, and CanExecuteSave reads indexes 0 to
        /// 5. Starting from an empty list, both branches of InitializePassCodes leave exactly six
        /// entries.
        /// </summary>
        private readonly List<string> _CachePassCodes = [];

        public PassCodeViewModel(IStringServiceManager stringService, IRegionManager regionManager, ICyveZoLogger logger,
            ICyveZoDialogService cyvezoDialogService,
            IFittingAPISessionPropertiesHandler sessionProperties) : base(stringService, cyvezoDialogService)
        {
            _RegionManager = regionManager;
            _Logger = logger;
            _SessionProperties = sessionProperties;

            AddStrings(typeof(RunTimeStringIDs));

            Initialize();
        }
        public override void Initialize()
        {
            // The guard keeps commands and cache from being built twice when Initialize is called
            // again after the constructor's own call.
            if (!IsInitialized)
            {
                base.Initialize();

                InitializeCommands();
                InitializePassCodes();
            }
        }

        private void InitializeCommands()
        {
            EditCommand = new DelegateCommand(EditCommandEx);
            // Only Save has a can-execute rule, so it alone is wrapped. DiscardCommands disposes
            // the wrapper on Dispose.
            SaveCommand = new AutoCanExecuteCommandWrapper(new DelegateCommand(SaveCommandEx, CanExecuteSave));
            CloseCommand = new DelegateCommand(CloseCommandEx);
        }

        private void InitializePassCodes()
        {
            string passCode = _SessionProperties.GetPatientAppCurrentPassCode();

            if (!string.IsNullOrEmpty(passCode))
            {
                // Only a code of exactly six characters is split. For example, "482915" sets
                // PassCode1 to "4", PassCode2 to "8", and so on through PassCode6 = "5".
                if (passCode.Length == 6)
                {
                    PassCode1 = passCode.Substring(0, 1);
                    PassCode2 = passCode.Substring(1, 1);
                    PassCode3 = passCode.Substring(2, 1);
                    PassCode4 = passCode.Substring(3, 1);
                    PassCode5 = passCode.Substring(4, 1);
                    PassCode6 = passCode.Substring(5, 1);

                    // The cache is filled from the properties just set, so it matches the boxes
                    // one for one.
                    _CachePassCodes.Clear();
                    _CachePassCodes.Add(PassCode1);
                    _CachePassCodes.Add(PassCode2);
                    _CachePassCodes.Add(PassCode3);
                    _CachePassCodes.Add(PassCode4);
                    _CachePassCodes.Add(PassCode5);
                    _CachePassCodes.Add(PassCode6);
                }
                else
                {
                    // In this branch the box properties keep their current values, and only the
                    // cache gets six placeholders.
                    SetPassCodeInitialValues();

                    _Logger.Log(
                        $"{nameof(InitializePassCodes)}() - Incorrect patient pass code's length.", Category.Information);
                }
            }
            else
            {
                SetPassCodeInitialValues();

                _Logger.Log(
                    $"{nameof(InitializePassCodes)}() - Patient is NULL.", Category.Information);
            }
        }

        private void SetPassCodeInitialValues()
        {
            for (int i = 0; i < 6; i++)
            {
                _CachePassCodes.Add(PASS_CODE_INITIAL_VALUE);
            }
        }

        /// <summary>
        /// Save is enabled when every box holds one digit and at least one differs from its cached digit.
        /// For example a cache of "123456" with box 3 set to "9" enables it.
        /// </summary>
        private bool CanExecuteSave()
        {
            // The two checks work together. For example, a cache of "*" in every slot with boxes 1
            // to 6 set to digits passes both and enables Save, while boxes identical to the cache
            // fail the first check.
            bool isValidPassCode = ValidatePassCode(_CachePassCodes[0], PassCode1) ||
                   ValidatePassCode(_CachePassCodes[1], PassCode2) ||
                   ValidatePassCode(_CachePassCodes[2], PassCode3) ||
                   ValidatePassCode(_CachePassCodes[3], PassCode4) ||
                   ValidatePassCode(_CachePassCodes[4], PassCode5) ||
                   ValidatePassCode(_CachePassCodes[5], PassCode6);

            // TryParse alone would accept "12" or "-1" in one box, so completeness is checked
            // separately with a stricter one-character rule.
            bool isComplete = IsSingleDigit(PassCode1) && IsSingleDigit(PassCode2) && IsSingleDigit(PassCode3) &&
                   IsSingleDigit(PassCode4) && IsSingleDigit(PassCode5) && IsSingleDigit(PassCode6);

            return isValidPassCode && isComplete;
        }

        private static bool IsSingleDigit(string value)
        {
            // Only ASCII '0' to '9' qualify. Null, empty, multi-character or non-digit input such
            // as "*" returns false.
            return value != null && value.Length == 1 && value[0] >= '0' && value[0] <= '9';
        }

        private void EditCommandEx()
        {
            EnablePassCodeEntry = true;
        }

        private void SaveCommandEx()
        {
            // The boxes are joined in order 1 to 6. For example, "1","2","3","4","5","6" gives
            // "123456".
            string passCode = $"{PassCode1}{PassCode2}{PassCode3}{PassCode4}{PassCode5}{PassCode6}";

            _SessionProperties.ChangePatientAppPassCode(passCode);
        }

        private void CloseCommandEx()
        {
            _Logger.Log(
                $"Closing PassCode Settings. Moving back to Patient page.",
                Category.Information);

            // The task returned by the navigation call is discarded, so Close does not wait for
            // navigation to finish.
            _ = _RegionManager.NavigateTo("MainSystemContentView").In("MainSystemContent");
        }

        private void DiscardCommands()
        {
            if (SaveCommand is AutoCanExecuteCommandWrapper autoCanExecuteCommandWrapper)
            {
                autoCanExecuteCommandWrapper.Dispose();
            }
        }

        /// <summary>
        /// A box counts as changed only if it parses as an integer and differs ordinally from its
        /// cached value. For example, cache "5" with box "7" gives true, while box "5" or "*" gives
        /// false.
        /// </summary>
        private static bool ValidatePassCode(string cacheCode, string passCode)
        {
            return int.TryParse(passCode, out _) && !string.Equals(cacheCode, passCode, StringComparison.Ordinal);
        }

        public override void Dispose()
        {
            // Commands are released before base.Dispose runs.
            DiscardCommands();
            base.Dispose();
            GC.SuppressFinalize(this);
        }

        #region StringIDs

        /// <summary>
        /// These numeric IDs are registered with AddStrings and resolved through the string
        /// service.
        /// </summary>
        private static class RunTimeStringIDs
        {
            public const string APP_SETTINGS = "9442";
            public const string PASS_CODE = "9443";
            public const string DESCRIPTION = "9444";
            public const string CLICK_TO_EDIT_PASSCODE = "9445";
            public const string SAVE = "2184";
        }

        #endregion
    }
}
