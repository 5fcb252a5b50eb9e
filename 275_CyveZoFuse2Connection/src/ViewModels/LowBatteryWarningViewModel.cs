/*
 * Shows a low-battery dialog whose title and message come from the ear side passed as dialog
 * context and from the session's active products. Initialize registers the string identifiers and
 * logs the warning. It then chooses a generic title in a monaural session or a left or right title
 * in a binaural one, and a charge message if either active product is rechargeable or a
 * replace-battery message otherwise. The OK command logs and closes the dialog with no result.
 */
using Prism.Commands;
using Prism.Services.Dialogs;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging;
using System.Threading.Tasks;
using System.Windows.Input;

using Category = CyveZo.XPlatform.Logging.Interfaces.Category;

namespace CyveZo.Fuse2.Connection.ViewModels
{
    /// <summary>
    /// LowBatteryWarning View model 
    /// </summary>
    public class LowBatteryWarningViewModel : BaseViewModel
    {
        private readonly Fuse3.FittingFrameworkAPI.Interfaces.IFittingAPISessionPropertiesHandler _SessionProperties;
        private XPlatform.Common.ObjectName _WarningTitle;
        private XPlatform.Common.ObjectName _WarningMessage;
        /// <summary>
        /// LowBatteryWarningViewModel constructor
        /// </summary>
        public LowBatteryWarningViewModel(IStringServiceManager stringService, Fuse3.Dialogs.Interfaces.ICyveZoDialogService cyvezoDialogService, Fuse3.FittingFrameworkAPI.Interfaces.IFittingAPISessionPropertiesHandler sessionProperties) : base(stringService, cyvezoDialogService)
        {
            this._SessionProperties = sessionProperties;
            // OK carries no CanExecute condition, so it is always enabled.
            this.OKCommand = new DelegateCommand(() => this.OnOK().Await());
        }

        public XPlatform.Common.ObjectName WarningTitle
        {
            get => this._WarningTitle;
            // SetProperty stores the value and raises change notification so the bound title
            // updates.
            set => this.SetProperty(ref this._WarningTitle, value);
        }

        public XPlatform.Common.ObjectName WarningMessage
        {
            get => this._WarningMessage;
            set => this.SetProperty(ref this._WarningMessage, value);
        }

        /// <summary>
        /// Values are string-service identifiers registered through AddStrings and resolved with
        /// GetString.
        /// </summary>
        internal static class RunTimeStringIDs
        {
            public const string OK = "2197";
            public const string LowBatteryWarning = "7007";
            public const string LowBatteryLeftInstrument = "9931";
            public const string LowBatteryRightInstrument = "9932";
            public const string BatteryShouldBeReplacedASAP = "9933";
            public const string DeviceShouldBeChargedASAP = "9934";
        }

        public ICommand OKCommand
        {
            get;
            private set;
        }

        public override void Initialize()
        {
            base.Initialize();
            CyveZoLogger.Instance.Log("Workflow:: Low battery warning", Category.UserInteraction);
            AddStrings(typeof(RunTimeStringIDs));

            // DialogContext must hold a boxed EarSide; any other type or null makes this cast
            // throw.
            var earSide = (XPlatform.Common.EarSide)this.DialogContext;
            var isMonaural = !this._SessionProperties.IsBinaural;
            // A missing product counts as not rechargeable. Example: Left null and Right
            // rechargeable gives true, and both null gives false.
            var isRechargeable = this._SessionProperties.LeftActiveProduct?.IsRechargeable == true || this._SessionProperties.RightActiveProduct?.IsRechargeable == true;

            if (isMonaural)
                this.WarningTitle = this.GetString(RunTimeStringIDs.LowBatteryWarning);
            else
                this.WarningTitle = earSide == XPlatform.Common.EarSide.Left ? this.GetString(RunTimeStringIDs.LowBatteryLeftInstrument) : this.GetString(RunTimeStringIDs.LowBatteryRightInstrument);

            // The message depends only on the products, not on the side, so in a binaural session
            // one rechargeable side yields the charge message for either ear.
            this.WarningMessage = isRechargeable ? this.GetString(RunTimeStringIDs.DeviceShouldBeChargedASAP) : this.GetString(RunTimeStringIDs.BatteryShouldBeReplacedASAP);
        }

        private Task OnOK()
        {
            CyveZoLogger.Instance.Log("Workflow:: OK on Low battery warning", Category.UserInteraction);
            // Both close arguments are null, so the dialog closes without passing a result or
            // parameters.
            return this.RaiseRequestClose(null, null);
        }
    }
}
