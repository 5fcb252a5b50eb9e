/*
 * Builds the screen for choosing a device calibration per ear during reconfiguration.
 * CreateUserIteractionContentsCollection first loads the active session products and asks the
 * reconfiguration handler for receiver recommendations. It then adds one radio list per concerned
 * side, right before left, optionally a display panel for the opposite ear, and a shared warning
 * block stored under EarSide.Both. Picking a radio item, and the initial selection made as each
 * list is built, stores the calibration in RightSelectedCalibration or LeftSelectedCalibration.
 * The same step also pushes it to the side content provider's audiogram chart fitting range and
 * instrument view. Derived classes can replace the list title and thumbnail per side.
 */
namespace CyveZo.Fuse2.StatemachinePresentation.ViewModels
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
    using CyveZo.Fuse2.StateMachineCore;
    using CyveZo.Fuse2.StringService.Interfaces;
    using CyveZo.Fuse2.UICommon;
    using CyveZo.Fuse3.Automation.Connection;
    using CyveZo.Fuse3.Bindable.Interfaces;
    using CyveZo.Fuse3.Component.Interfaces;
    using CyveZo.Fuse3.Dialogs.Interfaces;
    using CyveZo.Fuse3.DomainSupport;
    using CyveZo.Fuse3.DomainSupport.Interfaces;
    using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
    using CyveZo.Fuse3.IconPack;
    using CyveZo.Fuse3.Material;
    using CyveZo.Fuse3.Presentation.Interfaces;
    using CyveZo.Fuse3.Theme;
    using CyveZo.XPlatform.BleIdentifier;
    using CyveZo.XPlatform.Common;
    using System;

    /// <summary>
    /// Derived screens read RightSelectedCalibration and LeftSelectedCalibration to learn the
    /// user's choice once the lists have been built.
    /// </summary>
    public abstract class ReConfigurationSelectionBaseViewModel : StateMachineBaseViewModel
    {
        /// <summary>
        /// Static strings cached from runtime.
        /// </summary>
        private static class RuntimeStrings
        {
            // Available Conversion Options
            public const string AvailableConversions = "4017";

            // Tooltip text
            public const string ToolTip = "7585";

            // Current Configuration
            public const string Current = "7586";

            // Noah Configuration
            public const string Noah = "7587";

            // Recommended Configuration
            public const string Recommended = "7588";

            // Database text
            public const string Database = "9906";

            // Reconfiguration Warning
            public const string ReconfigurationWarning = "11412";

            // Use Recommended
            public const string UseRecommended = "10870";
        }

        /// <summary>
        /// The reconfiguration handler from the StateMachine that holds logic for prepming the recommendation
        /// choice for the App.
        /// </summary>
        private readonly IFittingAPIReconfigurationHandler _ReconfigurationHandler;

        /// <summary>
        /// We need this to initialize and add the IObjectItemsViewModel to the outer conversion
        /// view (conversion in right ear, top of screen it should show in ASTOUND/connected). Nothing else.
        /// </summary>
        private IAudiogramChartAndInstrumentContentProvider _SideContentProvider;

        /// <summary>
        /// Set only by OnCalibrationSelected; building the right list selects the product's current
        /// calibration, so after that it holds either that value or the user's pick.
        /// </summary>
        protected IDeviceCalibration RightSelectedCalibration { get; private set; }

        protected IDeviceCalibration LeftSelectedCalibration { get; private set; }

        /// <summary>
        /// Replaced on each call to AddInteractionContentsForConcernedSide; it always holds both
        /// Left and Right keys, with a null value for an ear whose active product is missing.
        /// </summary>
        protected IDictionary<EarSide, IProduct> SessionProducts { get; private set; }

        /// <summary>
        /// Gets the session handler.
        /// </summary>
        /// <value>
        /// The session handler.
        /// </value>
        protected IFittingAPISessionPropertiesHandler SessionHandler { get; private set; }

        /// <summary>
        /// Gets the host handler.
        /// </summary>
        /// <value>
        /// The host handler.
        /// </value>
        protected IFittingAPIHostHandler HostHandler { get; private set; }

        /// <summary>
        /// The side content provider goes to the base class and is also kept here, because
        /// calibration changes update its chart and instrument view models directly.
        /// </summary>
        protected ReConfigurationSelectionBaseViewModel(IStringServiceManager stringService,
                                                        ICyveZoDialogService cyvezoDialogService,
                                                        IStateMachineScreenLayout screenLayout,
                                                        IAudiogramChartAndInstrumentContentProvider sideContentProvider,
                                                        IFittingAPISessionPropertiesHandler sessionHandler,
                                                        IFittingAPIHostHandler hostHandler,
                                                        IStatemachinePresentationFactory presentationFactory,
                                                        IFittingAPIReconfigurationHandler reconfigurationHandler)
            : base(stringService, cyvezoDialogService, screenLayout, sideContentProvider, presentationFactory)
        {
            this._SideContentProvider = sideContentProvider;
            this.SessionHandler = sessionHandler;
            this.HostHandler = hostHandler;
            _ReconfigurationHandler = reconfigurationHandler;
        }

        /// <summary>
        /// Gets the title of the available options.
        /// </summary>
        /// <param name="side">The side.</param>
        /// <value>
        /// The title of the available options.
        /// </value>
        protected virtual ObjectName GetOptionsTitle(EarSide side) => null;

        /// <summary>
        /// Gets the options layout thumbnail.
        /// </summary>
        /// <param name="side">The side.</param>
        /// <value>
        /// The options thumbnail.
        /// </value>
        protected virtual ProgressStates? GetOptionsThumbnail(EarSide side) => null;

        /// <summary>
        /// Creates the user interaction contents collection.
        /// </summary>
        /// <returns>The user interaction content collection.</returns>
        protected override async Task<IList<IInteractionContentPerSide>> CreateUserIteractionContentsCollection()
        {
            // The result has a fixed order: first the per-side lists (plus the other ear's display
            // when added), then the common warning contents.
            IList<IInteractionContentPerSide> collection = new List<IInteractionContentPerSide>();

            // for the being worked side
            IInteractionContentPerSide contents = this.PresentationFactory.CreateInteractionContentsPerSide();
            this.AddInteractionContentsForConcernedSide(contents);
            collection.Add(contents);

            // If only one side is being worked, add the connected side.
            if (collection.Count >= 1 && collection[0].Keys.Count == 1)
            {
                // The other ear's display is added only when the single key is one ear. For
                // example, ConcernedSide Right gives keys {Right}, so a Left display is added; a
                // both-ears session has two keys and gets none.
                if (collection[0].Keys.Where(x => x.IsMonaural()).Any())
                {
                    await this.AddDisplayContentForOtherSide(collection[0]);
                }
            }

            // Add common Information layout in both sides
            IInteractionContentPerSide commonContents = this.PresentationFactory.CreateInteractionContentsPerSide();
            // The shared warning is placed under EarSide.Both so that it belongs to neither ear's
            // list.
            IObjectItemsViewModel commonItems = this.PresentationFactory.CreateObjectItemsViewModel();
            commonItems.Orientation = ItemOrientation.Vertical;
            this.AddInformationContents(commonItems);
            commonContents[EarSide.Both] = commonItems;
            collection.Add(commonContents);

            return collection;
        }

        /// <summary>
        /// Order matters: SessionProducts must be filled before UpdateRecommendations, which
        /// indexes it per side. The radio lists, built afterwards, read each product's recommended
        /// configuration to mark the recommended item.
        /// </summary>
        protected virtual void AddInteractionContentsForConcernedSide(IInteractionContentPerSide interactionContentsPerSide)
        {
            this.SetSessionProducts();
            this.UpdateRecommendations();

            // Add Right side, then left side.
            if (this.ConcernedSide.ContainsSide(EarSide.Right))
            {
                // Each side gets its own vertical list, added to the per-side contents under that
                // side's key.
                this.AddInteractionContentForSide(EarSide.Right, interactionContentsPerSide);
            }

            if (this.ConcernedSide.ContainsSide(EarSide.Left))
            {
                this.AddInteractionContentForSide(EarSide.Left, interactionContentsPerSide);
            }
        }

        // we need to adjust recommendations after getting recommendations per side
        private void UpdateRecommendations()
        {
            // Recommendations are requested first with includeMM true for each concerned side; a
            // side outside ConcernedSide keeps a null result, so a one-ear session skips the
            // masked adjustment below.
            DeviceConfiguration? rightRecommendation = null;
            DeviceConfiguration? leftRecommendation = null;

            if (this.ConcernedSide.ContainsSide(EarSide.Right))
            {
                // always get recoomendations, recalibrate if not masked
                rightRecommendation = this._ReconfigurationHandler.GetRecommendedReceiverConfiguration(
                    EarSide.Right, this.SessionProducts[EarSide.Right], includeMM: true);
            }

            if (this.ConcernedSide.ContainsSide(EarSide.Left))
            {
                // always get recoomendations, recalibrate if not masked
                leftRecommendation = this._ReconfigurationHandler.GetRecommendedReceiverConfiguration(
                    EarSide.Left, this.SessionProducts[EarSide.Left], includeMM: true);
            }

            // only if we are updating both sides
            if (rightRecommendation.HasValue && leftRecommendation.HasValue)
            {
                // When exactly one side comes back as MaRIE, that same side is requested again
                // with includeMM false. For example, right MaRIE and left not makes !isRightMasked
                // false, so the else branch re-requests Right; left MaRIE and right not
                // re-requests Left. When both are MaRIE, neither branch runs, and these repeat
                // calls ignore their return value.
                bool isRightMasked = rightRecommendation == DeviceConfiguration.MaRIE;
                bool isLeftMasked = leftRecommendation == DeviceConfiguration.MaRIE;

                // if a side is masked, make sure to recalibrate for non-masked sides
                if (isRightMasked || isLeftMasked)
                {
                    if (!isRightMasked)
                    {
                        this._ReconfigurationHandler.GetRecommendedReceiverConfiguration(
                            EarSide.Left, this.SessionProducts[EarSide.Left], includeMM: false);
                    }
                    else if (!isLeftMasked)
                    {
                        this._ReconfigurationHandler.GetRecommendedReceiverConfiguration(
                            EarSide.Right, this.SessionProducts[EarSide.Right], includeMM: false);
                    }
                }
            }
        }

        /// <summary>
        /// Adds one information layout with the reconfiguration warning title, its automation id
        /// and a warning thumbnail, wrapped in a bindable content control; a null items view model
        /// adds nothing.
        /// </summary>
        private void AddInformationContents(IObjectItemsViewModel itemsViewModel)
        {
            if (itemsViewModel != null)
            {
                ILayoutViewModel layout = this.PresentationFactory.CreateLayoutViewModel(LayoutTypes.Information);
                layout.Title.Text = this.GetString(RuntimeStrings.ReconfigurationWarning);
                layout.Title.AutomationId = ReconfigureAutomationIds.ReconfigureWarningMsg;
                layout.Thumbnail.Content = ProgressStates.Warning;
                var layoutContent = this.PresentationFactory.CreateBindableContentControlViewModel(layout, true);
                itemsViewModel.AddContent(layoutContent);
            }
        }

        /// <summary>
        /// Reads each ear's active product store from the session handler; a missing active product
        /// yields a null entry instead of an exception here.
        /// </summary>
        private void SetSessionProducts() =>
            this.SessionProducts = new Dictionary<EarSide, IProduct>()
            {
                { EarSide.Left, this.SessionHandler.GetActiveProduct(EarSide.Left)?.ProductStore },
                { EarSide.Right, this.SessionHandler.GetActiveProduct(EarSide.Right)?.ProductStore },
            };

        /// <summary>
        /// Creates a vertical items view model, fills it with the titled option list for the side,
        /// then registers it under that side.
        /// </summary>
        private void AddInteractionContentForSide(EarSide side, IInteractionContentPerSide interactionContentsPerSide)
        {
            IObjectItemsViewModel itemsViewModel = this.PresentationFactory.CreateObjectItemsViewModel();
            itemsViewModel.Orientation = ItemOrientation.Vertical;
            this.AddUserActionOptionsForSide(side, itemsViewModel);
            interactionContentsPerSide.Add(side, itemsViewModel);
        }

        private void AddUserActionOptionsForSide(EarSide side, IObjectItemsViewModel itemsViewModel)
        {
            // Created layout for the list title.
            var selectionList = this.PresentationFactory.CreateLayoutContentObjectItemsContentViewModel(LayoutTypes.Title);
            // A derived class returning null from GetOptionsTitle or GetOptionsThumbnail gets the
            // "available conversions" runtime string and the Information state as defaults.
            selectionList.Content.Title.Text = this.GetOptionsTitle(side) ?? this.GetString(RuntimeStrings.AvailableConversions);
            selectionList.Content.Thumbnail.Content = this.GetOptionsThumbnail(side) ?? ProgressStates.Information;

            // Set tooltip of the outer box in case enable install lith is disabled
            selectionList.ToolTip = this.GetString(RuntimeStrings.ToolTip);

            // Start adding physical power levels.
            this.AddPowerLevelsForSide(side, selectionList.Content);
            // The list is added to the side's items only after all its power-level entries have
            // been filled in.
            itemsViewModel.AddContent(selectionList);
        }

        /// <summary>
        /// Adds one radio item per entry in the product's DevicePowerLevels. Every item shares the
        /// same command, group name and groupId, which carries the product's current calibration,
        /// so together they form one radio group. After the loop, OnCalibrationSelected is invoked
        /// with groupId so the chart and instrument view show the current calibration before the
        /// user picks anything.
        /// </summary>
        private void AddPowerLevelsForSide(EarSide side, ILayoutContentObjectItemsViewModel viewModel)
        {
            var product = this.GetProduct(side);
            IEnumerable<IDeviceCalibration> calibrations = product.DevicePowerLevels;
            ICommand changedCommand = new Prism.Commands.DelegateCommand<CalibrationOption?>(this.OnCalibrationSelected);
            CalibrationOption groupId = new CalibrationOption() { Side = side, DeviceCalibration = product.CurrentDeviceCalibration };
            string groupName = this.GetGroupName(side);
            foreach (var calibration in calibrations)
            {
                var option = new CalibrationOption() { Side = side, DeviceCalibration = calibration };

                // Each item's automation id is built from the side name and the calibration's
                // configuration name, so ids stay distinct across ears and options.
                var actionItem = this.PresentationFactory.CreateRadioActionItem(
                    changedCommand,
                    option,
                    groupId,
                    this.GetCalibrationName(side, calibration),
                    groupName,
                    side,
                    automationId: ReconfigureAutomationIds.GetItemsAutomationIds(
                        side.ToString(), calibration.DeviceConfig.ToString()));

                // An item is marked as recommended only when all three checks hold: its
                // configuration equals the product's RecommendedReceiverConfig, the side has an
                // audiogram, and the side is not the CROS transmitter side. A null SessionHandler
                // makes the comparison with true fail, so no item is marked.
                if (product.RecommendedReceiverConfig == calibration.DeviceConfig &&
                    this.SessionHandler?.HasAudiogramForSide(side) == true && side != this.SessionHandler.GetCrosTxSide())
                {
                    // The recommended item is placed in a horizontal row next to a footnote
                    // showing a filled star icon.
                    var horizontalLayout = this.PresentationFactory.CreateObjectItemsViewModel();
                    horizontalLayout.Orientation = ItemOrientation.Horizontal;
                    horizontalLayout.Spacing = MaterialAllSizes.XXSmall;

                    var textLayout = this.PresentationFactory.CreateLayoutViewModel(LayoutTypes.Footnote);
                    textLayout.Thumbnail.Content = IconTypes.StarFilled;

                    var layoutContent = this.PresentationFactory.CreateBindableContentControlViewModel(textLayout, false);
                    // The star is disabled, so ToolTipServiceShowOnDisabled is set to keep its
                    // "use recommended" tooltip visible.
                    layoutContent.IsEnabled = false;
                    layoutContent.ToolTip = this.GetString(RuntimeStrings.UseRecommended);
                    layoutContent.ToolTipServiceShowOnDisabled = true;

                    horizontalLayout.AddContent(actionItem);
                    horizontalLayout.AddContent(layoutContent);
                    viewModel.AddItem(horizontalLayout);
                    // Skips the plain add below, because the item is already inside the horizontal
                    // row.
                    continue;
                }

                viewModel.AddItem(actionItem);
            }

            // need to initialize UI
            this.OnCalibrationSelected(groupId);
        }

        /// <summary>
        /// Builds the option label as the configuration name plus an optional suffix. If the
        /// configuration equals the connected product's current one, the suffix is the "current"
        /// string. Otherwise, if it equals the initial session product's configuration and both
        /// products share a ProductID, the suffix is the "database" string. Any other option has no
        /// suffix.
        /// </summary>
        private ObjectName GetCalibrationName(EarSide side, IDeviceCalibration calibration)
        {
            string suffixRuntimeString = string.Empty;
            IProduct connectedProduct = this.GetProduct(side);
            string key = side == EarSide.Left ? "LeftInitialSessionProduct" : "RightInitialSessionProduct";
            // The initial product comes from a per-side context parameter when one is present,
            // otherwise from the host's fitted product for that side.
            IProduct products = this.Context.Parameters.Has(key) ? this.Context.Parameters[key].GetValueAs<IProduct>() : this.HostHandler.GetFittedProduct(side);

            if (calibration.DeviceConfig == connectedProduct?.CurrentDeviceConfig)
            {
                // calibration is active
                suffixRuntimeString = RuntimeStrings.Current;
            }
            else if (calibration.DeviceConfig == products?.CurrentDeviceConfig)
            {
                // calibration is based on the initial session product's state
                if (connectedProduct.ProductID == products?.ProductID)
                {
                    // A matching configuration from a product with a different ProductID gets no
                    // suffix.
                    suffixRuntimeString = RuntimeStrings.Database;
                }
            }

            // The leading space is added only when there is a suffix, so an unmarked option shows
            // the bare configuration name.
            string suffix = !string.IsNullOrEmpty(suffixRuntimeString) ? " " + this.GetPhysicalString(suffixRuntimeString) : string.Empty;
            return new ObjectName(0, calibration.DeviceConfigName.StringValue + suffix);
        }

        /// <summary>
        /// Command handler and initial-selection hook: a null option is replaced by a default
        /// CalibrationOption. Only Right or Left sides update state; any other Side value changes
        /// nothing.
        /// </summary>
        private void OnCalibrationSelected(CalibrationOption? option)
        {
            var info = option ?? new CalibrationOption();

            if (info.Side == EarSide.Right)
            {
                this.RightSelectedCalibration = info.DeviceCalibration;
                // The fitting range is updated before the instrument display, both using the
                // calibration just stored.
                this.UpdateFittingRanges(EarSide.Right, this.RightSelectedCalibration);
                this.UpdateCalibrationDisplayForSide(EarSide.Right, this.RightSelectedCalibration);
            }
            else if (info.Side == EarSide.Left)
            {
                this.LeftSelectedCalibration = info.DeviceCalibration;
                this.UpdateFittingRanges(EarSide.Left, this.LeftSelectedCalibration);
                this.UpdateCalibrationDisplayForSide(EarSide.Left, this.LeftSelectedCalibration);
            }
        }

        private void UpdateCalibrationDisplayForSide(EarSide side, IDeviceCalibration calibration)
        {
            // Pushes the chosen calibration to the instrument view model that the side content
            // provider holds for this ear.
            this._SideContentProvider.GetInstrumentViewModel(side).UpdateByCalibration(calibration);
        }

        private void UpdateFittingRanges(EarSide side, IDeviceCalibration deviceCalibration)
        {
            Product product = this.GetProduct(side);
            // The as-cast yields null for any calibration that is not a DeviceCalibration, and
            // that null is passed on to GetFittingRangeValues.
            DeviceCalibration selectedCalibration = deviceCalibration as DeviceCalibration;
            IAudiogramChartViewModel chartViewModel = this._SideContentProvider.GetAudiogramChartViewModel(side);
            // The closed fitting range on the side's audiogram chart is recalculated from the
            // product and the selected calibration.
            chartViewModel.UpdateClosedFittingRange(this.SessionHandler.GetFittingRangeValues(product, selectedCalibration));
        }

        private async Task AddDisplayContentForOtherSide(IInteractionContentPerSide interactionContentsPerSide)
        {
            // The opposite of the concerned side; the panel is added only when that opposite is a
            // single ear.
            var otherSide = this.ConcernedSide.ReturnOppositeSide();

            if (otherSide.IsMonaural())
            {
                // Doing this in a common manner since the object items viewmodel object will be added to the dictionary with EarSide only at the end.
                var itemsViewModel = this.PresentationFactory.CreateObjectItemsViewModel();
                itemsViewModel.Orientation = ItemOrientation.Vertical;
                // The display content is awaited before being added, so the other ear's entry is
                // complete when it is registered under its side.
                itemsViewModel.AddContent(await this.GetDisplayContentForOtherSide(otherSide));
                interactionContentsPerSide.Add(otherSide, itemsViewModel);
            }
        }

        /// <summary>
        /// Passed as CalibrationOption? because Prism's DelegateCommand&lt;T&gt; requires T to be a
        /// reference type or a Nullable type; a null parameter is handled in OnCalibrationSelected.
        /// </summary>
        private struct CalibrationOption
        {
            public EarSide Side { get; set; }

            public IDeviceCalibration DeviceCalibration { get; set; }
        }
    }
}
