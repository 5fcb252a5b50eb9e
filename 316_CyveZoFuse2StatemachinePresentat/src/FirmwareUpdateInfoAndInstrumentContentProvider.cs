/*
 * Combines an instrument side provider and a firmware-update-info provider into one side content
 * provider, forwarding most members to one of the two. For each side, the content list holds the
 * base contents, then the instrument view, then the firmware info view if that view reports
 * HasValidContent. InitializeAsync and SetProductInformation call the base, then the firmware-info
 * provider, then the instrument provider, one after another.
 */
using System.Threading.Tasks;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.Shared.Common.Validation;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.StatemachinePresentation.ViewModels
{
    public interface IFirmwareUpdateInfoAndInstrumentContentProvider : IInstrumentSideContentProvider,
        IFirmwareUpdateInfoContentProvider
    {
    }

    public class FirmwareUpdateInfoAndInstrumentContentProvider : SideContentProvider,
        IFirmwareUpdateInfoAndInstrumentContentProvider
    {
        #region Fields

        /// <summary>
        /// Both wrapped providers are set once in the constructor, and the state they hold backs
        /// the matching properties here.
        /// </summary>
        private IFirmwareUpdateInfoContentProvider _FirmwareUpdateInfoContentProvider;
        private IInstrumentSideContentProvider _InstrumentContentProvider;

        #endregion

        #region Properties

        /// <summary>
        /// Read-only pass-through, so the instrument provider alone decides which view model is
        /// returned.
        /// </summary>
        public IHearingInstrumentViewModel LeftInstrumentViewModel => _InstrumentContentProvider.LeftInstrumentViewModel;

        public IHearingInstrumentViewModel RightInstrumentViewModel =>
            _InstrumentContentProvider.RightInstrumentViewModel;

        /// <summary>
        /// The setter writes into the wrapped firmware provider, so assigning here changes that
        /// provider's state too.
        /// </summary>
        public IFirmwareUpdateInfoViewModel LeftFirmwareUpdateInfoViewModel
        {
            get => _FirmwareUpdateInfoContentProvider.LeftFirmwareUpdateInfoViewModel;
            set => _FirmwareUpdateInfoContentProvider.LeftFirmwareUpdateInfoViewModel = value;
        }

        public IFirmwareUpdateInfoViewModel RightFirmwareUpdateInfoViewModel
        {
            get => _FirmwareUpdateInfoContentProvider.RightFirmwareUpdateInfoViewModel;
            set => _FirmwareUpdateInfoContentProvider.RightFirmwareUpdateInfoViewModel = value;
        }

        #endregion

        #region Constructors

        public FirmwareUpdateInfoAndInstrumentContentProvider(ISideViewModel rightSideViewModel,
            ISideViewModel leftSideViewModel,
            IComponentFactory componentFactory,
            IInstrumentSideContentProvider instrumentSideContentProvider,
            IFirmwareUpdateInfoContentProvider firmwareUpdateInfoContentProvider) : base(rightSideViewModel,
            leftSideViewModel, componentFactory)
        {
            // The side view models and component factory are passed to the base, and only the two
            // wrapped providers are checked here.
            ArgumentValidator.VerifyParamsNonNull(instrumentSideContentProvider, firmwareUpdateInfoContentProvider);
            _InstrumentContentProvider = instrumentSideContentProvider;
            _FirmwareUpdateInfoContentProvider = firmwareUpdateInfoContentProvider;
        }

        #endregion

        #region Methods

        public IHearingInstrumentViewModel GetInstrumentViewModel(EarSide side) =>
            _InstrumentContentProvider.GetInstrumentViewModel(side);

        public IFirmwareUpdateInfoViewModel GetFirmwareUpdateInfoViewModel(EarSide side) =>
            _FirmwareUpdateInfoContentProvider.GetFirmwareUpdateInfoViewModel(side);

        /// <summary>
        /// Calibration and physical properties affect only the instrument provider, not the
        /// firmware info.
        /// </summary>
        public void UpdateConfigurationForSide(EarSide side, IDeviceCalibration calibration) =>
            _InstrumentContentProvider.UpdateConfigurationForSide(side, calibration);

        public void UpdatePhysicalPropertiesForSide(EarSide side, PhysicalProperties physicalProperties) =>
            _InstrumentContentProvider.UpdatePhysicalPropertiesForSide(side, physicalProperties);

        protected override void AddSideContents(EarSide side)
        {
            base.AddSideContents(side);
            var sideViewModel = GetSideViewModel(side);
            sideViewModel.AddContent(_InstrumentContentProvider.GetInstrumentViewModel(side));
            var firmwareUpdateInfoViewModel =
                _FirmwareUpdateInfoContentProvider.GetFirmwareUpdateInfoViewModel(side);
            
            // Without valid firmware content, the orientation is left as it was and only the
            // instrument view is added. With valid content, the layout becomes vertical so the
            // firmware info sits below the instrument view.
            if (firmwareUpdateInfoViewModel.HasValidContent)
            {
                sideViewModel.Contents.Orientation = ItemOrientation.Vertical;
                sideViewModel.AddContent(firmwareUpdateInfoViewModel);
            }
        }

        public override async Task InitializeAsync(EarSide side, ObjectName title,
            ProductInformation productInformation, ObjectName? serialNumberTitle = null,
            ObjectName? firmwareVersionTitle = null)
        {
            await base.InitializeAsync(side, title, productInformation, serialNumberTitle, firmwareVersionTitle);
            // Each provider finishes before the next starts, in the same order used by
            // SetProductInformation.
            await _FirmwareUpdateInfoContentProvider.InitializeAsync(side, productInformation);
            await _InstrumentContentProvider.InitializeAsync(side, productInformation);
        }
        
        public override void SetProductInformation(EarSide side, ProductInformation productInformation)
        {
            base.SetProductInformation(side, productInformation);
            // The same product information is passed to both wrapped providers after the base has
            // stored it.
            _FirmwareUpdateInfoContentProvider.SetProductInformation(side, productInformation);
            _InstrumentContentProvider.SetProductInformation(side, productInformation);
        }

        #endregion
    }
}
