/*
 * Backs a connection help dialog. It loads communication interface images and form factor
 * animations from an XML file in the configured data folder, prefixes their file names with the
 * configured image and animation folders, and preselects the image matching the current
 * communication device. Choosing an image clears the selected animation, refills the animation
 * list with those of the same interface type and selects the first. One command closes the dialog
 * with OK; the smart launcher command closes it with Yes and is executable only outside a TA
 * session. All setup runs in the constructor, where the XML data must be loaded before any
 * selection.
 */
using Prism.Services.Dialogs;
using CyveZo.Fuse2.Connection.Models;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Automation.Connection;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Presentation.Commands;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Category = CyveZo.XPlatform.Logging.Interfaces.Category;

namespace CyveZo.Fuse2.Connection.ViewModels
{
    public class ConnectionAssistanceViewModel : BaseViewModel
    {
        /// <summary>
        /// Identifiers registered via AddStrings for the view's text lookups.
        /// </summary>
        private class RunTimeStringIDs
        {
            public const string ConnectionHelp = "8874";
            public const string ImConnectingUsing = "8876";
            public const string MyDeviceIs = "8879";
            public const string ConnectionInstructions = "8881";
            public const string Number1 = "8877";
            public const string Number2 = "8878";
            public const string Number3 = "8880";
            public const string Close = "8888";
            public const string CheckHearingAidFor = "10736";
            public const string Charged = "10737";
            public const string Bluetooth = "10738";
            public const string Powered = "10739";
            public const string Discoverable = "10740";
            public const string LegacyInfo = "10741";
            public const string BackSmartFit = "10742";
        }
        
        #region private variables

        private const string XML_FILE = "ComInterfaceAnimations.xml";

        private readonly ICyveZoLogger _Logger;
        private readonly IConfigMan _ConfigMan;
        private readonly IFittingAPIConnectionHandler _ConnectionHandler;
        private readonly IFittingAPISessionPropertiesHandler _SessionProperties;

        /// <summary>
        /// Complete animation list from the XML; FormFactorAnimations holds the subset for the
        /// selected interface.
        /// </summary>
        private List<FormFactorAnimation> _AllFormFactorAnimations;
        private ComInterfaceImage _SelectedComInterfaceImage;
        private List<FormFactorAnimation> _FormFactorAnimations;
        private FormFactorAnimation _SelectedFormFactorAnimation;
        #endregion

        #region properties
        /// <summary>
        /// Set once in the constructor from configuration, without any change notification.
        /// </summary>
        public bool HasLegacyProducts { get; private set; }

        public List<ComInterfaceImage> ComInterfaceImages { get; set; }
        public ComInterfaceImage SelectedComInterfaceImage
        {
            get => _SelectedComInterfaceImage;
            set
            {
                // The old animation is cleared first so it never stays selected against a new
                // interface; when the new image is null, SetFormFactorAnimations skips and the
                // selection stays null.
                SelectedFormFactorAnimation = null;
                SetProperty(ref _SelectedComInterfaceImage, value);
                SetFormFactorAnimations();
            }
        }

        public List<FormFactorAnimation> FormFactorAnimations
        {
            get => _FormFactorAnimations;
            set => SetProperty(ref _FormFactorAnimations, value);
        }

        public FormFactorAnimation SelectedFormFactorAnimation
        {
            get => _SelectedFormFactorAnimation;
            set => SetProperty(ref _SelectedFormFactorAnimation, value);
        }

        #endregion

        #region commands
        public ICommand CloseInteractionCommand { get; private set; }
        public ICommand SmartLauncherCommand { get; private set; }
        #endregion

        #region ctor
        public ConnectionAssistanceViewModel(IStringServiceManager stringService,
                                            ICyveZoDialogService cyvezoDialogService,
                                            ICyveZoLogger logger, IConfigMan configMan,
                                            IFittingAPIConnectionHandler connectionHandler,
                                            IFittingAPISessionPropertiesHandler sessionHandler) 
            : base(stringService, cyvezoDialogService)
        {
            // Assigned before SetComInterfaceImages so the XML reader built there receives it.
            StringService = stringService;
            _Logger = logger;
            _ConfigMan = configMan;
            _ConnectionHandler = connectionHandler;
            _SessionProperties = sessionHandler;
            InitializeStrings();
            // Images and animations must be loaded before selection because both selection steps
            // read them; the explicit SetFormFactorAnimations call repeats work the image setter
            // already did.
            SetComInterfaceImages();
            SetSelectedComInterfaceImage();
            SetFormFactorAnimations();
            SetLegacyInfoVisibility();
            CloseInteractionCommand = new AnalyticsDelegateCommand(async () => await CloseInteractionCommandEx(),
                                                ConnectionAssistanceAutomationIds.CloseAction);
            SmartLauncherCommand = new AnalyticsDelegateCommand(async() => await SmartLauncherCommandEx(),
                                                                SmartLauncherCanExecute,
                                                                ConnectionAssistanceAutomationIds.SmartLauncherAction,
                                                                Category.Workflow);
            _Logger.Log("Connection Assistance Model initialized.", Category.Workflow);
        }

        private void SetLegacyInfoVisibility()
        {
            HasLegacyProducts = _ConfigMan.HasLegacyProducts();
        }

        private void InitializeStrings()
        {
            AddStrings(typeof(RunTimeStringIDs));
        }
        #endregion

        #region private methods
        private void SetComInterfaceImages()
        {
            // Relies on the DataPath preference; one reader supplies both the image list and the
            // full animation list.
            var fileName = Path.Combine(_ConfigMan.GetApplicationPreference("DataPath"), XML_FILE);
            var comInterfaceAnimationXMLReader = new ComAssistanceXMLReader(StringService, fileName, _Logger);
            ComInterfaceImages = comInterfaceAnimationXMLReader.GetComInterfaceImages();
            _AllFormFactorAnimations = comInterfaceAnimationXMLReader.GetFormFactorAnimations();
            var imagePath = _ConfigMan.GetApplicationPreference("ImagePath");
            var animationsPath = _ConfigMan.GetApplicationPreference("AnimationsPath");
            // File names are rewritten in place, for example Images joined with a.png gives
            // Images\a.png; Path.Combine returns the second part unchanged if it is already
            // rooted.
            ComInterfaceImages.ForEach(c => c.ImageName = Path.Combine(imagePath, c.ImageName));
            _AllFormFactorAnimations.ForEach(c => c.FileName = Path.Combine(animationsPath, c.FileName));
            _Logger.Log("Connection Assistance Model animations are ready.", Category.Workflow);
        }
        private void SetSelectedComInterfaceImage()
        {
            // Without a handler or any image, nothing is selected and SelectedComInterfaceImage
            // stays null.
            if (_ConnectionHandler != null && ComInterfaceImages is not null && ComInterfaceImages.Count > 0)
            {
                // An unset device is first filled in from the stored preference so the lookup
                // below has a type to match.
                if (_ConnectionHandler.CurrentCommunicationDevice == Fuse3.Shared.Common.CommunicationDeviceTypes.NotSet)
                {
                    _ConnectionHandler.SetCommunicationDeviceFromPreference();
                }
                var communicationDeviceType = _ConnectionHandler.CurrentCommunicationDevice;
                var type = _ConnectionHandler.GetCommunicationDeviceTypeName(communicationDeviceType);
                if (!string.IsNullOrWhiteSpace(type))
                {
                    // FirstOrDefault yields null when no image ID equals the type name, and the
                    // fallback below catches that.
                    SelectedComInterfaceImage = ComInterfaceImages.FirstOrDefault(c => c.ID == type);
                }
                if (SelectedComInterfaceImage == null)
                {
                    // Example: a device type name with no matching image, or a blank name, ends up
                    // selecting the first image in the list.
                    SelectedComInterfaceImage = ComInterfaceImages[0];
                }
            }
        }

        private void SetFormFactorAnimations()
        {
            if (_AllFormFactorAnimations != null && SelectedComInterfaceImage != null)
            {
                // FindAll returns an empty list rather than null when nothing matches, and the
                // next line then leaves the selection null.
                FormFactorAnimations = _AllFormFactorAnimations.FindAll(f => f.ComInterfaceType == SelectedComInterfaceImage.ComInterfaceType);
                SelectedFormFactorAnimation = FormFactorAnimations?.Count > 0 ? FormFactorAnimations[0] : null;
                _Logger.Log($"Displaying animations for form factor:{SelectedComInterfaceImage.Name?.StringValue}", Category.Workflow);
            }
        }

        private Task CloseInteractionCommandEx()
        {
            // OK marks a plain close; SmartLauncherCommandEx closes with Yes so the caller can
            // tell the two apart.
            return RaiseRequestClose(new DialogResult(ButtonResult.OK));
        }

        private bool SmartLauncherCanExecute()
        {
            // A null session handler makes the comparison true, so the command is enabled unless a
            // TA session is known to be active.
            return _SessionProperties?.IsTAInSession != true;
        }

        private Task SmartLauncherCommandEx()
        {
            return RaiseRequestClose(new DialogResult(ButtonResult.Yes));
        }

        #endregion
    }
}
