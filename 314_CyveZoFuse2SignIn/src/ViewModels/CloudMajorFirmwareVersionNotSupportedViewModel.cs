/*
 * Builds the content of a dialog that shows each active ear's firmware versions and closes when OK
 * is pressed. Initialize runs once: it wires the OK command, registers the dialog's string keys,
 * then asks the session properties handler which ear sides are active. For each active side it
 * builds an items view model holding one text line. That line shows a side label, a "New" version
 * taken from GetMaximumFirmwareVersion and a "Current" version taken from
 * GetMinimumFirmwareVersion, both computed from the cloud and device versions. The view reads the
 * two side properties, and OkCommand routes to the base close request.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Prism.Commands;
using Prism.Services.Dialogs;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;

namespace CyveZo.Fuse2.SignIn.ViewModels
{
    public class CloudMajorFirmwareVersionNotSupportedViewModel : BaseViewModel
    {
        private readonly IFittingAPISessionPropertiesHandler _SessionPropertiesHandler;
        private readonly IComponentFactory _ComponentFactory;
        private readonly IPresentationFactory _PresentationFactory;
        /// <summary>
        /// Passed as its own item, so it becomes a separate run that splits the side label from the
        /// "New" part and the "New" part from the "Current" part.
        /// </summary>
        private const string WHITE_SPACE = " ";

        #region Properties

        /// <summary>
        /// Stays null when the active product side does not contain the right ear.
        /// </summary>
        private IObjectItemsViewModel _RightSideVersionViewModel;
        public IObjectItemsViewModel RightSideVersionViewModel
        {
            get => _RightSideVersionViewModel;
            private set => SetProperty(ref _RightSideVersionViewModel, value);
        }

        /// <summary>
        /// Stays null when the active product side does not contain the left ear.
        /// </summary>
        private IObjectItemsViewModel _LeftSideVersionViewModel;
        public IObjectItemsViewModel LeftSideVersionViewModel
        {
            get => _LeftSideVersionViewModel;
            private set => SetProperty(ref _LeftSideVersionViewModel, value);
        }

        private ICommand _OkCommand;
        public ICommand OkCommand
        {
            get => _OkCommand;
            set => SetProperty(ref _OkCommand, value);
        }

        #endregion

        #region C'tors

        public CloudMajorFirmwareVersionNotSupportedViewModel(
            IStringServiceManager stringService,
            ICyveZoDialogService cyvezoDialogService,
            IFittingAPISessionPropertiesHandler sessionPropertiesHandler,
            IPresentationFactory presentationFactory,
            IComponentFactory componentFactory)
            : base(stringService, cyvezoDialogService)
        {
            _SessionPropertiesHandler = sessionPropertiesHandler;
            _ComponentFactory = componentFactory;
            _PresentationFactory = presentationFactory;
        }
        #endregion


        public override void Initialize()
        {
            // The guard makes repeated calls do nothing, so the command and the side view models
            // are built only once.
            if (!IsInitialized)
            {
                base.Initialize();
                // The delegate cannot return a task, so the close request is started through the
                // Await helper.
                OkCommand = new DelegateCommand(() => ExecuteOk().Await());

                // The string keys are registered before SetDisplayVersion, because that method
                // looks them up through GetString.
                AddStrings(typeof(RunTimeStringIDs));
                SetDisplayVersion();

                IsInitialized = true;
            }
        }

        private void SetDisplayVersion()
        {
            // A side value containing both ears fills both properties. A left-only value leaves
            // RightSideVersionViewModel null.
            EarSide capabilitySide = _SessionPropertiesHandler.GetActiveProductSide();

            if (capabilitySide.ContainsSide(EarSide.Left))
            {
                LeftSideVersionViewModel = GetDisplayVersionForSide(EarSide.Left);
            }
            if (capabilitySide.ContainsSide(EarSide.Right))
            {
                RightSideVersionViewModel = GetDisplayVersionForSide(EarSide.Right);
            }
        }

        private IObjectItemsViewModel GetDisplayVersionForSide(EarSide side)
        {
            IObjectItemsViewModel firmwareVersionStringModel = null;
            // Only a single side produces a view model; a combined side returns null.
            // SetDisplayVersion only ever passes Left or Right.
            if (side.IsMonaural())
            {
                firmwareVersionStringModel = _ComponentFactory?.CreateObjectItemsViewModel();

                var cloudFirmwareVersion = side == EarSide.Left
                    ? _SessionPropertiesHandler.LeftCloudHIFirmwareVersion
                    : _SessionPropertiesHandler.RightCloudHIFirmwareVersion;

                var deviceFirmwareVersion = _SessionPropertiesHandler.GetDeviceFirmwareVersion(side);

                ObjectName firmwareSideObjectName = side == EarSide.Left ? GetString(RunTimeStringIDs.LeftSideFirmwareVersion) : GetString(RunTimeStringIDs.RightSideFirmwareVersion);

                // If either version is missing, the items view model is returned with no content,
                // so the property is set but shows nothing.
                if (cloudFirmwareVersion != null && deviceFirmwareVersion != null)
                {
                    // Items in order: side label, space, "New" label, the version from
                    // GetMaximumFirmwareVersion, space, "Current" label, and the version from
                    // GetMinimumFirmwareVersion. Both calls receive the same cloud/device pair, in
                    // swapped argument order.
                    firmwareVersionStringModel.AddContent(
                        CreateTextViewModel(firmwareSideObjectName,
                            WHITE_SPACE,
                            GetString(RunTimeStringIDs.New),
                            _SessionPropertiesHandler.GetMaximumFirmwareVersion(cloudFirmwareVersion, deviceFirmwareVersion).ToString(),
                            WHITE_SPACE,
                            GetString(RunTimeStringIDs.Current),
                            _SessionPropertiesHandler.GetMinimumFirmwareVersion(deviceFirmwareVersion, cloudFirmwareVersion).ToString()
                        ));
                    CyveZoLogger.Instance.Log($"FirmwareVersion:: {side} deviceVersion={deviceFirmwareVersion} and cloudVersion={cloudFirmwareVersion}", Category.Info);
                }
            }
            return firmwareVersionStringModel;
        }

        /// <summary>
        /// Turns each non-null item into one run of a small, wrapping text view. It returns null
        /// when the presentation factory is null or creates no text view.
        /// </summary>
        private ITextViewModel CreateTextViewModel(params object[] items)
        {
            ITextViewModel textViewModel = _PresentationFactory?.CreateTextViewModel();
            if (textViewModel == null) return textViewModel;

            textViewModel.TextWrapping = TextWrapping.Wrap;
            textViewModel.TextTrimming = TextTrimming.CharacterEllipsis;
            textViewModel.FontSize = FontSize.Small;
             
            // A fresh collection replaces any existing inlines, so the runs hold only these items.
            textViewModel.InlineCollection = new ObservableCollection<IBindableInlineViewModel>();
            for (int i = 0; i < items.Length; i++)
            {
                object item = items[i];
                if (item == null) continue;
                IRunViewModel run = _PresentationFactory.CreateRunViewModel();
                run.Text = item;
                textViewModel.InlineCollection.Add(run);
            }
            // Runs only after all the runs have been added, so the view picks up the full set;
            // spacing is inserted afterwards.
            textViewModel.RefreshInlines();

            textViewModel.InsertSpacesBetweenInlines();

            return textViewModel;
        }

        private Task ExecuteOk()
        {
            return RaiseRequestClose();
        }


        #region Runtime strings

        /// <summary>
        /// String-service keys that AddStrings registers as one set; GetString resolves them to
        /// display text.
        /// </summary>
        internal static class RunTimeStringIDs
        {
            public const string Ok = "2197";
            public const string Title = "10567";
            public const string Message = "10750";
            public const string New = "3001";
            public const string Current = "8017";
            public const string RightSideFirmwareVersion = "10672";
            public const string LeftSideFirmwareVersion = "10673";
        }
        #endregion
    }
}
