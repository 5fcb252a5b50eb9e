/*
 * Connects a right and a left side view model to per-ear operations, selecting the model by
 * EarSide. InitializeAsync applies whichever of title, product information, serial number and
 * firmware version were supplied. It then initializes the matching side view model and calls the
 * virtual AddSideContents, which derived providers override to attach their own content. All work
 * is synchronous, and a completed task is returned. Disposal releases both side view models once.
 */
using System.Threading.Tasks;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.Material.WPF;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.Shared.Common.Validation;
using CyveZo.XPlatform.Common;
using CyveZo.Fuse3.Logging.Interfaces;
using ILogger = CyveZo.XPlatform.Logging.Interfaces.ILogger;

namespace CyveZo.Fuse2.StatemachinePresentation.ViewModels
{
    public class SideContentProvider : ISideContentProvider
    {
        /// <summary>
        /// Set at the end of the first Dispose call; later calls do nothing. Derived classes read
        /// it to guard their own disposal.
        /// </summary>
        protected bool IsDisposed { get; private set; }

        public ISideViewModel RightConnectionSideViewModel { get; }
        public ISideViewModel LeftConnectionSideViewModel { get; }
        public IObjectItemsViewModel ItemsViewModel { get; }
        public bool ShowShadowOnItems { get; set; }
        public MaterialSnackbar CenterSnackBar { get; set; }

        public SideContentProvider(ISideViewModel rightSideViewModel, ISideViewModel leftSideViewModel, IComponentFactory componentFactory)
        {
            ArgumentValidator.VerifyParamsNonNull(rightSideViewModel, leftSideViewModel);

            RightConnectionSideViewModel = rightSideViewModel;
            LeftConnectionSideViewModel = leftSideViewModel;
            // A null factory leaves ItemsViewModel null, and orientation is set only when an items
            // view model was created.
            ItemsViewModel = componentFactory?.CreateObjectItemsViewModel();
            if (ItemsViewModel != null)
            {
                ItemsViewModel.Orientation = ItemOrientation.Vertical;
            }
            CenterSnackBar = null;
        }

        /// <summary>
        /// Side view models are released only on an explicit Dispose (disposing true), but the flag
        /// is set in either case.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                if (disposing)
                {
                    LeftConnectionSideViewModel.Dispose();
                    RightConnectionSideViewModel.Dispose();
                }

                IsDisposed = true;
            }
        }

        /// <summary>
        /// The base step only validates the side; derived providers call it first and then add
        /// their view models to the side's content.
        /// </summary>
        protected virtual void AddSideContents(EarSide side)
        {
            ArgumentValidator.VerifySingleEarSide(side);
        }

        /// <summary>
        /// Each optional argument is applied only when non-null, so later calls can update one
        /// field without clearing the others.
        /// </summary>
        public virtual Task InitializeAsync(EarSide side, ObjectName title, ProductInformation productInformation, ObjectName serialNumberTitle = null, ObjectName firmwareVersionTitle = null)
        {
            Task initializeTasks = Task.CompletedTask;


            if (title != null)
            {
                SetTitle(side, title);
            }

            if (productInformation != null)
            {
                SetProductInformation(side, productInformation);
            }

            if (serialNumberTitle != null)
            {
                SetSerialNumber(side, serialNumberTitle);
            }

            if (firmwareVersionTitle != null)
            {
                SetFirmwareVersion(side, firmwareVersionTitle);
            }

            // Only Left or Right initializes a side view model; any other value skips both
            // branches but still reaches AddSideContents, which rejects it.
            if (side == EarSide.Right)
            {
                RightConnectionSideViewModel.Initialize();
            }

            if (side == EarSide.Left)
            {
                LeftConnectionSideViewModel.Initialize();
            }

            AddSideContents(side);
            return initializeTasks;
        }

        /// <summary>
        /// Sets up both ears with no title or product data, left before right, each awaited in
        /// turn.
        /// </summary>
        public async Task InitializeAsync()
        {
            await InitializeAsync(EarSide.Left, null, null, null, null);
            await InitializeAsync(EarSide.Right, null, null, null, null);
        }

        public Task InitializeAsync(EarSide side, ProductInformation productInformation)
        {
            return InitializeAsync(side, null, productInformation, null, null);
        }

        public void SetTitle(EarSide side, ObjectName title)
        {
            ArgumentValidator.VerifySingleEarSide(side);

            GetSideViewModel(side).SetTitle(title);
        }

        public void SetSerialNumber(EarSide side, ObjectName title)
        {
            ArgumentValidator.VerifySingleEarSide(side);

            GetSideViewModel(side).SetSerialNumber(title);
        }

        public void SetFirmwareVersion(EarSide side, ObjectName title)
        {
            ArgumentValidator.VerifySingleEarSide(side);

            GetSideViewModel(side).SetFirmwareVersion(title);
        }

        public virtual void SetProductInformation(EarSide side, ProductInformation productInformation)
        {
            ArgumentValidator.VerifySingleEarSide(side);

            GetSideViewModel(side).SetProductInformation(productInformation);
        }

        public ProductInformation GetProductInformation(EarSide side)
        {
            ArgumentValidator.VerifySingleEarSide(side);

            return GetSideViewModel(side).GetProductInformation();
        }

        /// <summary>
        /// After validation anything other than Right resolves to the left side view model; derived
        /// providers override this to return a more specific type.
        /// </summary>
        public virtual ISideViewModel GetSideViewModel(EarSide side)
        {
            ArgumentValidator.VerifySingleEarSide(side);

            return side == EarSide.Right 
                ? RightConnectionSideViewModel
                : LeftConnectionSideViewModel;
        }

        /// <summary>
        /// The public Dispose always takes the disposing path, so side view models and derived
        /// resources are released.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }
    }
}
