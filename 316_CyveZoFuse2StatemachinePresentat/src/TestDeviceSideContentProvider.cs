/*
 * Replaces the generic side view models with test-device side view models for each ear and returns
 * them from GetSideViewModel. InitializeAsync sets the title, initializes the matching side and
 * hides its instrument details. It does not apply product information, serial number or firmware
 * version, and it adds no side contents. Dispose releases both test-device view models.
 */
using System.Threading.Tasks;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.Shared.Common.Validation;
using CyveZo.XPlatform.Common;
using ILogger = CyveZo.XPlatform.Logging.Interfaces.ILogger;

namespace CyveZo.Fuse2.StatemachinePresentation.ViewModels
{
    public class TestDeviceSideContentProvider : SideContentProvider, ITestDeviceSideContentProvider
    {
        public TestDeviceSideContentProvider(ITestDeviceSideViewModel rightSideViewModel,
            ITestDeviceSideViewModel leftSideViewModel,
            IComponentFactory componentFactory)
            : base(rightSideViewModel, leftSideViewModel, componentFactory)
        {
            ArgumentValidator.VerifyParamsNonNull(rightSideViewModel, leftSideViewModel);

            // These hold the same instances passed to the base, typed as test-device view models
            // so the instrument header can be reached.
            RightTestDeviceSideViewModel = rightSideViewModel;
            LefTestDeviceSideViewModel = leftSideViewModel;
            CenterSnackBar = null;
        }

        public ITestDeviceSideViewModel RightTestDeviceSideViewModel { get; set; }
        public ITestDeviceSideViewModel LefTestDeviceSideViewModel { get; set; }
        public bool ShowShadowOnItems { get; set; }

        public override ITestDeviceSideViewModel GetSideViewModel(EarSide side)
        {
            // Skips side validation: any value other than Right, including None, returns the left
            // test-device view model.
            return side == EarSide.Right
                ? RightTestDeviceSideViewModel
                : LefTestDeviceSideViewModel;
        }

        public override Task InitializeAsync(EarSide side, ObjectName title, ProductInformation productInformation, ObjectName serialNumberTitle = null,
            ObjectName firmwareVersionTitle = null)
        {
            // The title is set even when null, and all other optional data is ignored for test
            // devices.
            SetTitle(side, title);

            if (side == EarSide.Right)
            {
                RightTestDeviceSideViewModel.Initialize();
                // The header is initialized with the side and then told to hide instrument
                // details.
                RightTestDeviceSideViewModel.InstrumentHeaderViewModel.ShowInstrumentDetails = false;
            }

            if (side == EarSide.Left)
            {
                LefTestDeviceSideViewModel.Initialize();
                LefTestDeviceSideViewModel.InstrumentHeaderViewModel.ShowInstrumentDetails = false;
            }

            return Task.CompletedTask;
        }

        protected override void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                // Disposes the test-device view models only on an explicit Dispose; the base
                // Dispose is not called from here.
                if (disposing)
                {
                    LefTestDeviceSideViewModel.Dispose();
                    RightTestDeviceSideViewModel.Dispose();
                }
            }
        }
    }
}
