/*
 * Side view model for a test device, holding status, header, content and product-information state
 * for one ear. Each bindable property stores into a backing field through the base class's
 * SetProperty. Content added through AddContent or AddPrograms lands in a single item collection
 * created at construction. Product information is only stored and returned, with no effect on the
 * displayed properties.
 */
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Shared.Common.Validation;
using CyveZo.Fuse3.Bindable;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Configuration;
using CyveZo.Fuse3.Controls.Extended.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Domain.Interfaces;
using CyveZo.Fuse3.Material;
using CyveZo.Fuse3.Pattern;
using CyveZo.Fuse3.Pattern.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Theme;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.StatemachinePresentation.ViewModels
{
    public class TestDeviceSideViewModel : BaseViewModel, ITestDeviceSideViewModel
    {
        public TestDeviceSideViewModel(IStringServiceManager stringServiceManager, IComponentFactory componentFactory, IPatternFactory patternFactory)
            : base(stringServiceManager, null)
        {
            // Both factories must be non-null; they are used only here, to create the content
            // collection and the instrument header, and are not kept.
            ArgumentValidator.VerifyParamsNonNull(componentFactory, patternFactory);
            Contents = componentFactory.CreateObjectItemsViewModel();
            InstrumentHeaderViewModel = patternFactory.CreateInstrumentHeaderViewModel();
            _StatusMessage = null;
        }

        public EarSide Side
        {
            get => _Side;
            set => SetProperty(ref _Side, value);
        }
        public bool IsStatusVisible
        {
            get => _IsStatusVisible;
            set => SetProperty(ref _IsStatusVisible, value);
        }
        public ObjectName StatusMessage
        {
            get => _StatusMessage;
            set => SetProperty(ref _StatusMessage, value);
        }
        public ProgressStates Status
        {
            get => _Status;
            set => SetProperty(ref _Status, value);
        }
        /// <summary>
        /// The setter is private, so the collection made in the constructor is the one every
        /// AddContent call adds to.
        /// </summary>
        public IObjectItemsViewModel Contents
        {
            get => _Contents;
            private set => SetProperty(ref _Contents, value);
        }
        /// <summary>
        /// Get-only and set once in the constructor; SetTitle writes into it rather than replacing
        /// it.
        /// </summary>
        public IInstrumentHeaderViewModel InstrumentHeaderViewModel { get; }
        public bool IsProgramsEnabled
        {
            get => _IsProgramsEnabled;
            set => SetProperty(ref _IsProgramsEnabled, value);
        }
        public bool IsSimulated
        {
            get => _IsSimulated;
            set => SetProperty(ref _IsSimulated, value);
        }
        public IObjectToggleSwitchViewModel TelecoilToggle
        {
            get => _TelecoilToggle;
            set => SetProperty(ref _TelecoilToggle, value);
        }
        public MaterialSnackbarItem SnackbarItem
        {
            get => _SnackbarItem;
            set => SetProperty(ref _SnackbarItem, value);
        }

        public void AddContent(object content)
        {
            Contents.AddContent(content);
        }
        /// <summary>
        /// Programs share the Contents collection with other content; the only difference from
        /// AddContent is that null is rejected.
        /// </summary>
        public void AddPrograms(object content)
        {
            ArgumentValidator.VerifyNonNull(content);
            AddContent(content);
        }
        public void SetSerialNumber(ObjectName serialNumber)
        {
            //Not implemented
        }

        public void SetFirmwareVersion(ObjectName firmwareVersion)
        {
            //Not implemented.
        }
        public void SetTitle(ObjectName title)
        {
            // Writes the text into the header's nested title, so the header's Title and its inner
            // Title must already exist.
            InstrumentHeaderViewModel.Title.Title.Text = title;
        }
        public void SetProductInformation(ProductInformation productInformation)
        {
            // Null is rejected, so once set the stored product information is never null again,
            // though GetProductInformation returns null before the first call.
            ArgumentValidator.VerifyNonNull(productInformation);

            _ProductInformation = productInformation;
        }
        public ProductInformation GetProductInformation()
        {
            return _ProductInformation;
        }
        public void UpdateFullNameOnConnectionLost()
        {
        }

        /// <summary>
        /// Backing fields for the properties above; each is written through SetProperty, except
        /// _ProductInformation and the constructor's direct assignment of _StatusMessage.
        /// </summary>
        private ProductInformation _ProductInformation;
        private EarSide _Side;
        private bool _IsStatusVisible;
        private ObjectName _StatusMessage;
        private ProgressStates _Status;
        private IObjectItemsViewModel _Contents;
        private bool _IsProgramsEnabled;
        private bool _IsSimulated;
        private IObjectToggleSwitchViewModel _TelecoilToggle;
        private MaterialSnackbarItem _SnackbarItem;
    }
}
