/*
 * Backs a dialog that asks for a name for a new custom rule. Each change to NewRuleName reruns
 * validation, which sets ErrorMessage. Each change to ErrorMessage then re-queries whether OK is
 * enabled. OK copies the name into the dialog's NewCustomRuleContext and closes; Cancel stores
 * null there and closes.
 */
namespace CyveZo.Fuse2.Fitting.ViewModels
{
    using Fitting.Support;
    using global::Prism.Commands;
    using Fuse3.Logging.Interfaces;
    using StringService.Interfaces;
    using System.Linq;
    using System.Threading.Tasks;
    using UICommon;
    using XPlatform.Common;
    using CyveZo.Fuse3.Dialogs.Interfaces;

    public class NewCustomRuleViewModel : BaseViewModel
    {
        private string _NewRuleName = string.Empty;
        private string _ErrorMessage;

        public ICyveZoLogger Logger { get; private set; }

        public string NewRuleName
        {
            get
            {
                return _NewRuleName;
            }

            set
            {
                if (SetProperty(ref _NewRuleName, value))
                {
                    ValidateName();
                }
            }
        }

        public string ErrorMessage
        {
            get
            {
                return _ErrorMessage;
            }

            set
            {
                // The null-conditional covers the constructor's validation, which runs before
                // OkCommand is assigned.
                if (SetProperty(ref _ErrorMessage, value))
                {
                    ((DelegateCommandBase)OkCommand)?.RaiseCanExecuteChanged();
                }
            }
        }

        public DelegateCommand OkCommand { get; private set; }

        public DelegateCommand CancelCommand { get; private set; }

        internal static class RunTimeStringIDs
        {
            public const string NewRule = "3377";
            public const string NewTargetRuleDescription = "3005";
            public const string OK = "2197";
            public const string Cancel = "2190";
            public const string CustomRuleCaption = "9813";
            public const string InvalidRuleError = "9820";
            public const string DuplicateRuleError = "9821";
        }

        /// <summary>
        /// Null when the dialog has no context or one of another type; OK, Cancel and the duplicate
        /// check then skip it.
        /// </summary>
        private NewCustomRuleContext NewCustomRuleContext
        {
            get
            {
                return DialogContext as NewCustomRuleContext;
            }
        }

        public NewCustomRuleViewModel(IStringServiceManager stringService, ICyveZoDialogService cyvezoDialogService, ICyveZoLogger logger) : base(stringService, cyvezoDialogService)
        {
            AddStrings(typeof(RunTimeStringIDs));

            Logger = logger;

            // With the initial empty name this yields the invalid-rule message, so OK starts
            // disabled.
            ValidateName();

            OkCommand = new DelegateCommand(() => OnOk().Await(), IsOkEnabled);
            CancelCommand = new DelegateCommand(() => OnCancel().Await());
        }

        /// <summary>
        /// The name travels back through the context; RaiseRequestClose itself receives null.
        /// </summary>
        private Task OnOk()
        {
            if (NewCustomRuleContext != null)
            {
                NewCustomRuleContext.NewRuleName = NewRuleName;
            }
            return RaiseRequestClose(null);
        }

        private bool IsOkEnabled()
        {
            return string.IsNullOrEmpty(ErrorMessage);
        }

        private Task OnCancel()
        {
            if (NewCustomRuleContext != null)
            {
                NewCustomRuleContext.NewRuleName = null;
            }

            return RaiseRequestClose(null);
        }

        /// <summary>
        /// Whitespace-only names are invalid. A duplicate needs an exact Equals match with an
        /// existing rule's NameId default value. Rules whose NameId or default value is null never
        /// match, and without a context nothing counts as a duplicate.
        /// </summary>
        private void ValidateName()
        {
            if (string.IsNullOrWhiteSpace(NewRuleName))
            {
                ErrorMessage = GetString(RunTimeStringIDs.InvalidRuleError).StringValue;
            }            
            else if (NewCustomRuleContext?.ExistingRules.Any(x => x.NameId?.DefaultValue?.Equals(NewRuleName) == true) == true)
            {
                ErrorMessage = GetString(RunTimeStringIDs.DuplicateRuleError).StringValue;
            }
            else
            {
                ErrorMessage = string.Empty;
            }
        }
    }
}
