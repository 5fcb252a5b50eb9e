/*
 * Builds the component view models by constructing concrete classes with the dependencies given to
 * its constructor, so each call returns a new instance wired to the same shared, read-only
 * references. Some creators pass the factory itself along, which lets the built view model ask for
 * further components. For example, FooterViewModel builds its two item lists through
 * CreateItemsViewModel. The layout creators chain together: a footer from CreateFooterViewModel
 * and a header go into CreateFullScreenLayout, and that layout goes into
 * CreateFullScreenViewModel. With the parameterless constructor, every dependency is null, and the
 * built view models receive those nulls.
 */
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Controls.Extended.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Material;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.XPlatform.Logging.Interfaces;
using IProgressViewModel = CyveZo.Fuse3.Component.Interfaces.IProgressViewModel;

namespace CyveZo.Fuse3.Component
{
    public class ComponentFactory : IComponentFactory
    {
        #region Members

        #region Private

        /// <summary>
        /// Each dependency is assigned once in the constructor and then handed unchanged to every
        /// view model that needs it. All of them are null when the parameterless constructor is
        /// used.
        /// </summary>
        private readonly IStringServiceViewModel _StringServiceViewModel;
        private readonly IPresentationFactory _PresentationFactory;
        private readonly IBindableFactory _BindableFactory;
        private readonly IControlsExtendedFactory _ControlsExtendedFactory;
        private readonly ICyveZoDialogService _CyveZoDialogService;
        private readonly ILogger _Logger;
        private readonly IStringServiceManager _StringServiceManager;

        #endregion

        #endregion
        #region Constructors

        /// <summary>
        /// Chains to the full constructor with null for all seven dependencies.
        /// FirmwareVersionViewModel, for instance, then returns from its constructor before
        /// creating its runs.
        /// </summary>
        public ComponentFactory()
            : this(null, null, null, null, null, null, null)
        {
        }

        /// <summary>
        /// Arguments are stored without any null check, so a missing dependency shows up only in
        /// the view models built later. Note that the dialog service is the second parameter here,
        /// not the fourth as in the field order.
        /// </summary>
        public ComponentFactory(
            IStringServiceViewModel stringServiceViewModel,
            ICyveZoDialogService cyvezoDialogService,
            IPresentationFactory presentationFactory,
            IBindableFactory bindableFactory,
            IControlsExtendedFactory controlsExtendedFactory,
            ILogger logger,
            IStringServiceManager stringServiceManager)
        {
            _StringServiceViewModel = stringServiceViewModel;
            _CyveZoDialogService = cyvezoDialogService;
            _PresentationFactory = presentationFactory;
            _BindableFactory = bindableFactory;
            _ControlsExtendedFactory = controlsExtendedFactory;
            _Logger = logger;
            _StringServiceManager = stringServiceManager;
        }
        #endregion

        #region Methods
        #region Layout

        public IFooterViewModel CreateFooterViewModel()
        {
            // Passes the factory itself so the footer can create its primary and secondary item
            // lists, which start hidden and horizontal.
            return new FooterViewModel(this);
        }

        public IFullScreenLayout CreateFullScreenLayout(IMaterialHeaderViewModel headerViewModel, IFooterViewModel footerViewModel)
        {
            return new FullScreenLayout(headerViewModel, footerViewModel);
        }

        public IFullScreenViewModel CreateFullScreenViewModel(IFullScreenLayout screenLayout)
        {
            // This is the only creator that uses the dialog service.
            return new FullScreenViewModel(_StringServiceViewModel, _CyveZoDialogService, screenLayout);
        }

        #endregion Layout

        #region ActionItem

        public IActionItemViewModel CreateActionItemViewModel()
        {
            return new ActionItemViewModel(_PresentationFactory);
        }
        public IActionItemViewModel<T> CreateActionItemViewModel<T>()
        {
            return new ActionItemViewModel<T>(_PresentationFactory);
        }
        public IObjectActionItemViewModel CreateObjectActionItemViewModel()
        {
            return new ObjectActionItemViewModel(_PresentationFactory);
        }
        #endregion ActionItem

        #region Items

        public IItemsViewModel<T> CreateItemsViewModel<T>()
        {
            return new ItemsViewModel<T>(_BindableFactory);
        }
        public IObjectItemsViewModel CreateObjectItemsViewModel()
        {
            return new ObjectItemsViewModel(_BindableFactory);
        }
        #endregion Items

        #region Devices

        #region Common

        public ILayoutViewModel CreateLayoutViewModel()
        {
            return new LayoutViewModel(_PresentationFactory);
        }

        public ILayoutContentViewModel<T> CreateLayoutContentViewModel<T>()
        {
            return new LayoutContentViewModel<T>(_PresentationFactory);
        }

        public ILayoutHyperlinkViewModel CreateLayoutHyperlinkViewModel()
        {
            return new LayoutHyperlinkViewModel(_PresentationFactory);
        }
        public ILayoutContentObjectViewModel CreateLayoutContentObjectViewModel()
        {
            return new LayoutContentObjectViewModel(_PresentationFactory);
        }

        public ILayoutContentItemsViewModel<T> CreateLayoutContentItemsViewModel<T>()
        {
            // Like the footer and the full-name and receiver creators, this one also receives the
            // factory itself besides the presentation factory.
            return new LayoutContentItemsViewModel<T>(_PresentationFactory, this);
        }

        public ILayoutContentObjectItemsViewModel CreateLayoutContentObjectItemsViewModel()
        {
            return new LayoutContentObjectItemsViewModel(_PresentationFactory, this);
        }

        #endregion Common


        #region Progress

        public IProgressViewModel CreateProgressViewModel()
        {
            return new ProgressViewModel(_BindableFactory, _PresentationFactory);
        }

        #endregion Progress

        #region FullName

        public IFullNameViewModel CreateFullNameViewModel()
        {
            return new FullNameViewModel(this, _PresentationFactory, _BindableFactory);
        }

        #endregion FullName

        #region SerialNumber

        public ISerialNumberViewModel CreateSerialNumberViewModel()
        {
            return new SerialNumberViewModel(_PresentationFactory);
        }

        #endregion SerialNumber

        #region FirmwareVersion

        public IFirmwareVersionViewModel CreateFirmwareVersionViewModel()
        {
            return new FirmwareVersionViewModel(_PresentationFactory);
        }

        #endregion FirmwareVersion

        #region Receiver

        public IDetectableReceiverViewModel CreateDetectableReceiverViewModel()
        {
            // Reads StringService from the string service view model at call time. This creator
            // and the next one therefore need that dependency to be non-null, or the call throws a
            // NullReferenceException.
            return new DetectableReceiverViewModel(_StringServiceViewModel.StringService, _PresentationFactory, this);
        }

        public IDetectableReceiverInformationViewModel CreateDetectableReceiverInformationViewModel()
        {
            return new DetectableReceiverInformationViewModel(_StringServiceViewModel.StringService, _PresentationFactory, _BindableFactory);
        }

        #endregion Receiver

        #region HearingInstrument

        public IHearingInstrumentViewModel CreateHearingInstrumentViewModel()
        {
            // This is the only creator that passes on the controls-extended factory and the
            // logger.
            return new HearingInstrumentViewModel(_BindableFactory, _ControlsExtendedFactory, _PresentationFactory, _Logger);

        }

        #endregion HearingInstrument

        #region HeadlineFeatures

        public IHeadlineFeaturesViewModel CreateHeadlineFeaturesViewModel()
        {
            return new HeadlineFeaturesViewModel(_PresentationFactory);

        }

        #endregion HeadlineFeatures

        #endregion Devices

        #endregion Methods
    }
}
