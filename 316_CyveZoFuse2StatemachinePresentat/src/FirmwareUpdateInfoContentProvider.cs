/*
 * Supplies each ear's side view model with a firmware-update-info view model as extra content, on
 * top of the shared side setup in SideContentProvider. The constructor tags the two injected
 * firmware view models with their ear. InitializeAsync runs the base setup first and then passes
 * product information to the firmware view model of the requested side. It then runs that model's
 * synchronous and asynchronous initialization and adds it to the side view model's content.
 * Dispose releases both firmware view models before the base releases the side view models.
 */
using System.Threading.Tasks;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.Shared.Common.Validation;
using CyveZo.XPlatform.Common;
using CyveZo.Fuse3.Logging.Interfaces;
using ILogger = CyveZo.XPlatform.Logging.Interfaces.ILogger;

namespace CyveZo.Fuse2.StatemachinePresentation.ViewModels
{
    public class FirmwareUpdateInfoContentProvider : SideContentProvider, IFirmwareUpdateInfoContentProvider
    {
        /// <summary>
        /// Guards this class's own Dispose step, which is separate from the base IsDisposed flag,
        /// so the firmware view models and base.Dispose are reached at most once.
        /// </summary>
        private bool _IsDisposed;

        public IFirmwareUpdateInfoViewModel LeftFirmwareUpdateInfoViewModel { get; set; }

        public IFirmwareUpdateInfoViewModel RightFirmwareUpdateInfoViewModel { get; set; }

        public FirmwareUpdateInfoContentProvider(ISideViewModel rightSideViewModel,
                                                 ISideViewModel leftSideViewModel,
                                                 IComponentFactory componentFactory,
                                                 IFirmwareUpdateInfoViewModel leftFirmwareUpdateInfoViewModel,
                                                 IFirmwareUpdateInfoViewModel rightFirmwareUpdateInfoViewModel)
        : base(rightSideViewModel, leftSideViewModel, componentFactory)
        {
            ArgumentValidator.VerifyParamsNonNull(rightSideViewModel, 
                                                  leftSideViewModel, 
                                                  leftFirmwareUpdateInfoViewModel, 
                                                  rightFirmwareUpdateInfoViewModel);

            LeftFirmwareUpdateInfoViewModel = leftFirmwareUpdateInfoViewModel;
            RightFirmwareUpdateInfoViewModel = rightFirmwareUpdateInfoViewModel;
            // Each injected view model is told its ear here, so callers can pass in firmware view
            // models without setting Side themselves.
            LeftFirmwareUpdateInfoViewModel.Side = EarSide.Left;
            RightFirmwareUpdateInfoViewModel.Side = EarSide.Right;
        }

        protected override void Dispose(bool disposing)
        {
            if (!_IsDisposed)
            {
                // Only an explicit Dispose call (disposing true) releases the firmware view
                // models; base.Dispose still runs in either case before the flag is set.
                if (disposing)
                {
                    LeftFirmwareUpdateInfoViewModel.Dispose();
                    RightFirmwareUpdateInfoViewModel.Dispose();
                }

                base.Dispose(disposing);

                _IsDisposed = true;
            }
        }

        protected override void AddSideContents(EarSide side)
        {
            // Rejects any value that is not a single ear before the side view model is looked up.
            ArgumentValidator.VerifySingleEarSide(side);

            GetSideViewModel(side).AddContent(GetFirmwareUpdateInfoViewModel(side));
        }

        public override async Task InitializeAsync(EarSide side, 
                                                   ObjectName title, 
                                                   ProductInformation productInformation, 
                                                   ObjectName serialNumberTitle = null, 
                                                   ObjectName firmwareVersionTitle = null)
        {
            await base.InitializeAsync(side, title, productInformation, serialNumberTitle, firmwareVersionTitle);

            // Product information is pushed only when supplied, so a null argument leaves the
            // firmware view model's existing information unchanged.
            if (productInformation != null)
            {
                SetProductInformation(side, productInformation);
            }

            if (side == EarSide.Left)
            {
                // The synchronous Initialize runs before the awaited InitializeAsync on the same
                // view model; for any side other than Left or Right neither branch runs.
                LeftFirmwareUpdateInfoViewModel.Initialize();
                await LeftFirmwareUpdateInfoViewModel.InitializeAsync();
            }

            if (side == EarSide.Right)
            {
                RightFirmwareUpdateInfoViewModel.Initialize();
                await RightFirmwareUpdateInfoViewModel.InitializeAsync();
            }

            AddSideContents(side);
        }


        public override void SetProductInformation(EarSide side, ProductInformation productInformation)
    {
        ArgumentValidator.VerifySingleEarSide(side);

        // Routes the product information to the firmware view model only; the side view model
        // receives it through the base SetProductInformation.
        GetFirmwareUpdateInfoViewModel(side).SetProductInformation(productInformation);
    }

        public IFirmwareUpdateInfoViewModel GetFirmwareUpdateInfoViewModel(EarSide side)
        {
            ArgumentValidator.VerifySingleEarSide(side);

            // After validation only Left or Right can arrive here, so anything other than Right
            // resolves to the left view model.
            return side == EarSide.Right
                ? RightFirmwareUpdateInfoViewModel
                : LeftFirmwareUpdateInfoViewModel;
        }
    }
}
