/*
 * Shows a warning about which of the DAI and Telecoil device options are missing on the concerned
 * side or sides, and lets the workflow continue. Initialization removes the "Back" footer item.
 * When the base class asks for interaction content, one vertical panel is registered under
 * EarSide.None. That panel holds a layout whose title is a formatted runtime string, filled with
 * the missing-option text and the affected-side name, plus a warning thumbnail and an
 * extra-information text. Continuing logs the step and raises an action on the base context.
 */
using System.Threading.Tasks;
using CyveZo.Fuse2.Connection.ViewModels.Interfaces;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Theme;
using CyveZo.XPlatform.Common;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StatemachinePresentation;

namespace CyveZo.Fuse2.Connection.ViewModels
{
    public class DeviceOptionsMismatchViewModel : ConnectionBaseViewModel, IDeviceOptionsMismatchViewModel
    {
        #region "Constructor"
        public DeviceOptionsMismatchViewModel( IStringServiceManager stringService,
            ICyveZoDialogService cyvezoDialogService,
            IStateMachineScreenLayout screenLayout,
            IInstrumentSideContentProvider sideContentProvider,
            ISystemStateService systemStateService,
            IStatemachinePresentationFactory presentationFactory) : base(stringService, cyvezoDialogService, screenLayout,sideContentProvider, presentationFactory, systemStateService)
        {

        }
        #endregion

        #region "Public methods"
        public override async Task InitializeAsync()
        {
            await base.InitializeAsync();
            // Base initialization is awaited first; the footer item named "Back" is then removed,
            // so this screen moves on only through OnContinue.
            base.ScreenLayout.FooterViewModel.RemoveFooterItem("Back", false);
        }

        #endregion

        #region "Private methods"

        /// <summary>
        /// Fills the given panel with one information layout; a null panel adds nothing and raises
        /// no error.
        /// </summary>
        private void AddInteractionContents(IObjectItemsViewModel itemsViewModel)
        {
            if (itemsViewModel != null)
            {
                var layout = base.PresentationFactory.CreateLayoutContentViewModel<ITextViewModel>(LayoutTypes.Information);
                layout.Title.Text = GetDeviceOptionsMismatchString();
                layout.Thumbnail.Content = ProgressStates.Warning;
                var warning = base.PresentationFactory.CreateTextViewModel(LayoutTypes.Information);
                warning.Text = base.GetString(RuntimeStrings.MissingOptionExtraInformation);
                layout.Content = warning;

                var control = base.PresentationFactory.CreateBindableContentControlViewModel(layout);
                itemsViewModel.AddContent(control);
            }
        }

        private ObjectName GetDeviceOptionsMismatchString()
        {
            // The Title runtime string is a format pattern: slot {0} receives the missing-option
            // text and slot {1} the affected-side name.
            string optionsMismatchString = string.Format(GetPhysicalString(RuntimeStrings.Title), GetSpecifiOptionsMismatchStrings(), GetAffectedSideString());
            return new ObjectName(0, optionsMismatchString);
        }

        /// <summary>
        /// Gathers the text for Left, then Right, for each side the base class marks as concerned;
        /// a side with no product or no missing option adds nothing, and if neither side applies
        /// the result is empty.
        /// </summary>
        private string GetSpecifiOptionsMismatchStrings()
        {
            string deviceOptionsMismatchStrings = string.Empty;
            if (IsConcernedSide(EarSide.Left))
            {
                deviceOptionsMismatchStrings += GetOptionsMismatchStringForSide(EarSide.Left);
            }
            if (IsConcernedSide(EarSide.Right))
            {
                var optionsMismatchStringRight = GetOptionsMismatchStringForSide(EarSide.Right);
                // The right text is appended only when it differs from what was gathered so far.
                // For example, Left and Right both missing DAI yield the DAI text once, while Left
                // missing DAI and Right missing Telecoil yield the two texts one after the other.
                deviceOptionsMismatchStrings = optionsMismatchStringRight != deviceOptionsMismatchStrings?
                deviceOptionsMismatchStrings + optionsMismatchStringRight: deviceOptionsMismatchStrings;
            }
            return deviceOptionsMismatchStrings;
        }

        /// <summary>
        /// Binaural sides use the Both string, Left uses Left, and any other non-binaural value
        /// falls to Right.
        /// </summary>
        private string GetAffectedSideString()
        {
            string affectedSide = string.Empty;
            if (ConcernedSide.IsBinaural())
            {
                affectedSide = RuntimeStrings.Both;
            }
            else
            {
                affectedSide = ConcernedSide == EarSide.Left ? RuntimeStrings.Left : RuntimeStrings.Right;
            }
            
            return string.IsNullOrEmpty(affectedSide) ? string.Empty : GetPhysicalString(affectedSide);
        }
        /// <summary>
        /// Picks one string ID from the side's product: both options absent gives the combined ID,
        /// only DAI absent the DAI ID, and only Telecoil absent the Telecoil ID.
        /// </summary>
        private string GetOptionsMismatchStringForSide(EarSide side)
        {
            var stringID = string.Empty;
            IProduct product = base.GetProduct(side);
            if (product != null)
            {
                if (!product.HasDeviceOption(DeviceOptions.DAI) && !product.HasDeviceOption(DeviceOptions.Telecoil))
                {
                    stringID = RuntimeStrings.DAIAndTelecoil;
                }
                else if (!product.HasDeviceOption(DeviceOptions.DAI))
                {
                    stringID = RuntimeStrings.DAI;
                }
                else if (!product.HasDeviceOption(DeviceOptions.Telecoil))
                {
                    stringID = RuntimeStrings.Telecoil;
                }
            }
            
            // With no product, or a product that has both options, the ID stays empty and an empty
            // string is returned without a lookup.
            return string.IsNullOrEmpty(stringID) ? string.Empty : GetPhysicalString(stringID);
        }
        #endregion

        #region "Override"
        /// <summary>
        /// All content goes under EarSide.None, so one shared panel covers both sides rather
        /// than a panel per ear.
        /// </summary>
        protected override Task AddInteractionContentsForConcernedSide(IInteractionContentPerSide interactionContentsPerSide)
        {
            if (interactionContentsPerSide != null)
            {
                var itemsViewModel = PresentationFactory.CreateObjectItemsViewModel();
                itemsViewModel.Orientation = ItemOrientation.Vertical;
                AddInteractionContents(itemsViewModel);
                interactionContentsPerSide.Add(EarSide.None, itemsViewModel);
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Overrides the base class's concerned-side parameter name with this screen's own key.
        /// </summary>
        protected override string GetConcernedSideParameter()
        {
            return "DeviceOptionsMismatchSide";
        }
        
        protected override Task OnContinue()
        {
            CyveZoLogger.Instance.Log("Workflow:: Continue from Device options mismatch screen");
            // Logs the step, then returns the task from raising a performed action with no
            // argument on the base context, so the caller's await covers the raise.
            return base.Context.RaiseActionPerformed(null);
        }
        
        #endregion
        /// <summary>
        /// String IDs resolved through GetPhysicalString or GetString.
        /// </summary>
        private static class RuntimeStrings
        {
            public const string Title = "5551";

            public const string DAI = "5548";

            public const string Telecoil = "284";

            public const string DAIAndTelecoil = "5550";

            public const string Both = "5552";

            public const string Right = "2244";

            public const string Left = "2245";

            public const string MissingOptionExtraInformation = "5702";
        }
    }
}
