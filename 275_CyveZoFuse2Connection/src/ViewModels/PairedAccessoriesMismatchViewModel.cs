/*
 * Shows an information screen listing the paired accessories that the handler reports, and lets
 * the workflow continue. The constructor stores the accessories handler and builds a map from
 * accessory type to runtime string ID. When the base class asks for interaction content, one
 * vertical panel is registered under EarSide.None. That panel holds a layout whose title places
 * the comma-joined accessory names inside a formatted runtime string. Initialization drops the
 * "Back" footer item, and continuing logs the step and raises an action on the base context.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyveZo.Fuse2.Connection.ViewModels.Interfaces;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Theme;
using CyveZo.XPlatform.Common;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StatemachinePresentation;

namespace CyveZo.Fuse2.Connection.ViewModels
{

    public class PairedAccessoriesMismatchViewModel : ConnectionBaseViewModel, IPairedAccessoriesMismatchViewModel
    {
        private readonly IFittingAPIAccessoriesHandler _AccessoriesHandler;
        /// <summary>
        /// Maps each displayable accessory type to its string ID; it is filled once in the
        /// constructor and only read afterwards.
        /// </summary>
        private readonly IDictionary<FuseAccessoryType, string> _AccessoryStringIds;
        #region "Constructor"
        public PairedAccessoriesMismatchViewModel(IStringServiceManager stringService,
            ICyveZoDialogService cyvezoDialogService,
            IStateMachineScreenLayout screenLayout,
            IInstrumentSideContentProvider sideContentProvider,
            IStatemachinePresentationFactory presentationFactory,
            ISystemStateService systemStateService,
            IFittingAPIAccessoriesHandler accessoriesHandler) : base(stringService, cyvezoDialogService, screenLayout, sideContentProvider, presentationFactory, systemStateService) 
        {
            _AccessoriesHandler = accessoriesHandler;
            _AccessoryStringIds = GetAccessoryStringIds();
        }
        #endregion

        #region "Public methods"

        public override async Task InitializeAsync()
        {
            await base.InitializeAsync();
            // Base initialization is awaited before the "Back" footer item is removed.
            base.ScreenLayout.FooterViewModel.RemoveFooterItem("Back", false);
        }
        #endregion

        #region "Private methods"

        private void AddInteractionContents(IObjectItemsViewModel itemsViewModel)
        {
            if (itemsViewModel != null)
            {
                var layout = base.PresentationFactory.CreateLayoutViewModel(LayoutTypes.Information);
                layout.Title.Text = GetAccessoriesMismatchString();
                layout.Thumbnail.Content= ProgressStates.Information;

                var control = base.PresentationFactory.CreateBindableContentControlViewModel(layout);
                itemsViewModel.AddContent(control);
            }
        }

        /// <summary>
        /// All streaming types are collapsed into a single BLE entry, so several streamers appear
        /// as one "streaming accessory" name. Example: [SAS, SpouseMicrophone, RemoteControl] becomes
        /// [RemoteControl, BLE], shown as the remote-control name then the streaming name.
        /// </summary>
        private ObjectName GetAccessoriesMismatchString()
        {
            List<string> accessoriesNames = new List<string>();
            var accessoriesList = _AccessoriesHandler.GetClearedAccessoriesList();
            // Every streaming-type entry, BLE itself included, is removed and a single BLE entry
            // is appended at the end; for example, [BLE, BTB] becomes [BTB, BLE].
            var streamingAccessories = accessoriesList.FindAll(al => IsSASType(al));
            if(streamingAccessories.Count > 0)
            {
                streamingAccessories.ForEach(sas => accessoriesList.Remove(sas));
                accessoriesList.Add(FuseAccessoryType.BLE);
            }
            // Every remaining type must be a key of _AccessoryStringIds (BLE, BTB or
            // RemoteControl), because the dictionary indexer throws KeyNotFoundException for any
            // other type. A lookup that yields null adds a null name, which string.Join renders as
            // empty text.
            accessoriesList?.ForEach(x => accessoriesNames.Add(base.GetString(_AccessoryStringIds[x])?.StringValue));
            var accessoriesToBeDisconnected = string.Join(", ", accessoriesNames);
            // The joined names, for example "A, B", fill slot {0} of the Title format string; an
            // empty list leaves that slot empty.
            string commonErrorString = string.Format(GetPhysicalString(RuntimeStrings.Title), accessoriesToBeDisconnected);
            return new ObjectName(-1, commonErrorString);
        }

        /// <summary>
        /// True for the five types treated as streaming accessories, which
        /// GetAccessoriesMismatchString merges into one BLE entry.
        /// </summary>
        private bool IsSASType(FuseAccessoryType accessoryType) =>
                            accessoryType == FuseAccessoryType.BLE ||
                            accessoryType == FuseAccessoryType.SAS ||
                            accessoryType == FuseAccessoryType.SpouseMicrophone ||
                            accessoryType == FuseAccessoryType.SpouseMicrophone2Micro ||
                            accessoryType == FuseAccessoryType.Apollo_MultiMic;

        /// <summary>
        /// The dictionary throws on duplicate keys, so each type may be added only once.
        /// </summary>
        private Dictionary<FuseAccessoryType, string> GetAccessoryStringIds()
        {
            var stringIds = new Dictionary<FuseAccessoryType, string>();
            stringIds.Add(FuseAccessoryType.BLE, RuntimeStrings.TitleStreamingAccessory);
            stringIds.Add(FuseAccessoryType.BTB, RuntimeStrings.PhoneClip);
            stringIds.Add(FuseAccessoryType.RemoteControl, RuntimeStrings.RemoteControl);

            return stringIds;
        }
        #endregion

        #region "Override"
        protected override Task AddInteractionContentsForConcernedSide(IInteractionContentPerSide interactionContentsPerSide)
        {
            if (interactionContentsPerSide != null)
            {
                var itemsViewModel = PresentationFactory.CreateObjectItemsViewModel();
                itemsViewModel.Orientation = ItemOrientation.Vertical;
                AddInteractionContents(itemsViewModel);
                // One shared panel is registered under EarSide.None; a null target skips building
                // the panel.
                interactionContentsPerSide.Add(EarSide.None, itemsViewModel);
            }
            return Task.CompletedTask;
        }

        protected override Task OnContinue()
        {
            CyveZoLogger.Instance.Log("Workflow:: Continue from Paired accessories mismatch screen");
            // Logs the step and returns the task from raising a performed action with no argument
            // on the base context.
            return base.Context.RaiseActionPerformed(null);
        }
        
        #endregion
        /// <summary>
        /// String IDs resolved through the string service.
        /// </summary>
        private static class RuntimeStrings
        {
            public const string Title = "9995";

            public const string TitleRemoteControl = "10000";

            public const string TitleBLE = "10005";

            public const string PhoneClip = "10002";

            public const string RemoteControl = "10000";

            public const string TitleStreamingAccessory = "10637";            
        }
    }
}
