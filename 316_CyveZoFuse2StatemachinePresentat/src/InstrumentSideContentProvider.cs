/*
 * Adds a hearing-instrument view model per ear to the shared side setup and keeps those models in
 * step with each side's product data. Every lookup through GetInstrumentViewModel first
 * re-evaluates the CROS overlay and bimodal placeholders, provided at least one instrument already
 * holds product information. The re-evaluation reads product information from the side view
 * models, so SetProductInformation updates the side view model first and the instrument view model
 * second. Calibration and physical-property updates go to the instrument view model of the given
 * side.
 */
using System.Threading.Tasks;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.Shared.Common.Validation;
using CyveZo.XPlatform.Common;
using CyveZo.Fuse3.Logging.Interfaces;
using ILogger = CyveZo.XPlatform.Logging.Interfaces.ILogger;

namespace CyveZo.Fuse2.StatemachinePresentation.ViewModels
{
    public class InstrumentSideContentProvider : SideContentProvider, IInstrumentSideContentProvider
    {
        public IHearingInstrumentViewModel LeftInstrumentViewModel { get; }
        public IHearingInstrumentViewModel RightInstrumentViewModel { get; }

        public InstrumentSideContentProvider(ISideViewModel rightSideViewModel,
                                             ISideViewModel leftSideViewModel,
                                             IComponentFactory componentFactory,
                                             IHearingInstrumentViewModel rightHearingInstrumentViewModel,
                                             IHearingInstrumentViewModel leftHearingInstrumentViewModel)
        : base(rightSideViewModel, leftSideViewModel, componentFactory)
        {
            // The side view models are validated by the base constructor; only the instrument view
            // models are checked here.
            ArgumentValidator.VerifyParamsNonNull(leftHearingInstrumentViewModel, rightHearingInstrumentViewModel);

            LeftInstrumentViewModel = leftHearingInstrumentViewModel;
            RightInstrumentViewModel = rightHearingInstrumentViewModel;
        }

        public override async Task InitializeAsync(EarSide side, ObjectName title, ProductInformation productInformation, ObjectName serialNumberTitle = null, ObjectName firmwareVersionTitle = null)
        {
            await base.InitializeAsync(side, title, productInformation, serialNumberTitle, firmwareVersionTitle);

            // Runs after the base has set titles, product data and side contents, so the
            // instrument view model is already attached when it initializes.
            GetInstrumentViewModel(side)?.Initialize();
        }

        /// <summary>
        /// Has a side effect beyond the lookup: it may change overlay visibility or replace an
        /// unloaded side with a bimodal placeholder before returning.
        /// </summary>
        public IHearingInstrumentViewModel GetInstrumentViewModel(EarSide side)
        {
            ArgumentValidator.VerifySingleEarSide(side);

            ProductInformation leftProdInfo = LeftInstrumentViewModel.ProductInformation;
            ProductInformation rightProdInfo = RightInstrumentViewModel.ProductInformation;
            // These checks read the instrument view models, not the side view models. On the very
            // first SetProductInformation call, neither instrument has data yet, so the refresh is
            // skipped.
            if (leftProdInfo != null || rightProdInfo != null)
            {
                RefreshCrosOverlayVisibility(side);
            }


            return side == EarSide.Right 
               ? RightInstrumentViewModel 
               : LeftInstrumentViewModel;
        }

        private void RefreshCrosOverlayVisibility(EarSide side)
        {
            // Reads the side view models, which SetProductInformation has already updated, rather
            // than the instrument view models.
            ProductInformation leftProductInformation = GetProductInformation(EarSide.Left);
            ProductInformation rightProductInformation = GetProductInformation(EarSide.Right);


            CyveZo.Fuse3.DomainSupport.Interfaces.IProduct leftProdnfo = leftProductInformation?.Product; 
            CyveZo.Fuse3.DomainSupport.Interfaces.IProduct rightProdInfo = rightProductInformation?.Product; 
            if (leftProdnfo != null && rightProdInfo != null)
            {
                // The overlay is set only when both products support CROS/BiCROS and exactly one
                // is a transmitter. For example, left TX true and right TX false gives left
                // overlay visible and right hidden. If both or neither are transmitters, both
                // flags are left unchanged.
                if (leftProdnfo.IsCrosBiCrosSupported && rightProdInfo.IsCrosBiCrosSupported &&
                    leftProdnfo.IsCrosTxSupported ^ rightProdInfo.IsCrosTxSupported)
                {
                    LeftInstrumentViewModel.IsCrosOverlayVisible = leftProdnfo.IsCrosTxSupported;
                    RightInstrumentViewModel.IsCrosOverlayVisible = rightProdInfo.IsCrosTxSupported;
                }
            }
            // PMFIT-6802 We have an issue when not all prefs are loaded, we want to remove the cros overlay in this situation. The user will get a warning when not all prefs are loaded.
            else if (side == EarSide.Left && leftProdnfo != null && rightProdInfo == null && leftProdnfo.IsCrosTxSupported)
            {
                LeftInstrumentViewModel.IsCrosOverlayVisible = false;
            }
            else if (side == EarSide.Right && leftProdnfo == null && rightProdInfo != null && rightProdInfo.IsCrosTxSupported)
            {
                RightInstrumentViewModel.IsCrosOverlayVisible = false;
            }

            // Yet another special case is with callano devices. When one side is a normal harmony device and the other side isn't loaded it's product is
            // null. This creats an issue that the callano side shows a BI icon even though it is disconnected. Hence we clear the instrument in this
            // case and set the callano device again. The icon will then be shown correct.
            if (leftProdnfo == null || rightProdInfo == null)
            {
                if(leftProdnfo != null || rightProdInfo != null)
                {
                    // Exactly one side is loaded here, so the loaded side's product alone decides
                    // whether the empty side becomes a bimodal placeholder.
                    if ((leftProdnfo != null ? leftProdnfo.IsBimodalDedicatedProduct() : rightProdInfo.IsBimodalDedicatedProduct()))
                    {
                        // Only the side with no product is cleared and replaced by the callano
                        // placeholder matching its ear.
                        if (leftProdnfo == null)
                        {
                            LeftInstrumentViewModel.Clear();
                            LeftInstrumentViewModel.SetCallanoDevice(CallanoTypes.BimodalLeftInstrument, "Bimodal left instrument");
                        }

                        if (rightProdInfo == null)
                        {
                            RightInstrumentViewModel.Clear();
                            RightInstrumentViewModel.SetCallanoDevice(CallanoTypes.BimodalRightInstrument, "Bimodal right instrument");
                        }
                    }
                }
            }

        }

        public override void SetProductInformation(EarSide side, ProductInformation productInformation)
        {
            // The base call must come first so the CROS refresh triggered by
            // GetInstrumentViewModel reads the new side product information.
            base.SetProductInformation(side, productInformation);


            GetInstrumentViewModel(side).ProductInformation = productInformation;
        }

        protected override void AddSideContents(EarSide side)
        {
            // The base call validates the side before the instrument view model is added as
            // content.
            base.AddSideContents(side);

            
            GetSideViewModel(side).AddContent(GetInstrumentViewModel(side));
        }

        public void UpdateConfigurationForSide(EarSide side, IDeviceCalibration calibration)
        {
            IHearingInstrumentViewModel instrumentViewModel = GetInstrumentViewModel(side);
            // The lookup may refresh CROS and bimodal state before the calibration is applied.
            instrumentViewModel.UpdateByCalibration(calibration);
        }

        public void UpdatePhysicalPropertiesForSide(EarSide side, PhysicalProperties physicalProperties)
        {
            IHearingInstrumentViewModel instrumentViewModel = GetInstrumentViewModel(side);
            instrumentViewModel.UpdateByPhysicalProperties(physicalProperties);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            // Both instrument view models are disposed after the base has released the side view
            // models, whatever the disposing flag.
            LeftInstrumentViewModel.Dispose();
            RightInstrumentViewModel.Dispose();
        }
    }
}
