/*
 * Drives a connection step where the user picks one technology level, a price point, to apply to
 * the connected hearing-instrument products. A segmented control in the center column lists the
 * price points that the connection handler reports as shared by both products, and a rule-based
 * initial choice is made. Each selection rebuilds the left and right side cards and stores a
 * per-side target product. Those stored products are read on continue, applied through the
 * connection handler and passed on in the context parameters. The side containers are created
 * before the center content, because rendering the center fills the side cards.
 */
using System;
using System.Linq;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.XPlatform.Common;
using CyveZo.Fuse2.StateMachineCore;
using System.Threading.Tasks;
using CyveZo.Fuse2.Connection.ViewModels.Interfaces;
using CyveZo.Fuse3.Bindable;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Controls.Extended.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Material;
using CyveZo.Fuse3.Theme;
using CyveZo.Fuse3.Presentation.Commands;
using CyveZo.Fuse3.Presentation.Interfaces;
using IBindableFactory = CyveZo.Fuse3.Bindable.Interfaces.IBindableFactory;
using Orientation = CyveZo.Fuse3.Bindable.Interfaces.Orientation;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Automation.Connection;

using CyveZo.Fuse2.StatemachinePresentation;
using DRANOZA.Fitting.Preferences;

namespace CyveZo.Fuse2.Connection.ViewModels
{
    /// <summary>
    /// Keeps its per-side UI containers and selected products in fields shared between center
    /// rendering, selection handling and continue.
    /// </summary>
    public class TechnologyLevelViewModel : ConnectionBaseViewModel, ITechnologyLevelViewModel
    {
        private readonly IFittingAPIConnectionHandler _ConnectionHandler;
        private readonly IFittingAPIConnectionValidation _ConnectionValidation;
        private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
        private readonly IFittingAPIReconfigurationHandler _ReconfigurationHandler;
        private readonly IFittingAPILockUnlockHandler _LockUnlockHandler;
        private readonly IBindableFactory _BindableFactory;
        private readonly IComponentFactory _ComponentFactory;
        private readonly IControlsExtendedFactory _ControlsExtendedFactory;
        private readonly ICyveZoLogger _Logger;
        private readonly IFittingAPICrosBiCrosHandler _CrosBiCrosHandler;

        private readonly ParameterCollection _Parameters;
        /// <summary>
        /// Per-side target product set by UpdateProductSideCards; null means no price-point change
        /// for that side, so OnContinue skips it.
        /// </summary>
        private Product _LeftSelectedProduct;
        private Product _RightSelectedProduct;

        /// <summary>
        /// Per-side card containers, created only for concerned sides; a side left null gets no
        /// card updates.
        /// </summary>
        private IObjectItemsViewModel _LeftActionContentViewModel;
        private IObjectItemsViewModel _RightActionContentViewModel;
        /// <summary>
        /// Decided in InitializeProducts and read afterwards in AddInteractionContentForCenter to
        /// choose whether the center column is shown.
        /// </summary>
        private bool _DisplayCenterPanel;

        public TechnologyLevelViewModel(IStringServiceManager stringService,
            ICyveZoDialogService cyvezoDialogService,
            IStateMachineScreenLayout screenLayout,
            IInstrumentSideContentProvider sideContentProvider,
            IComponentFactory componentFactory,
            IControlsExtendedFactory controlsExtendedFactory,
            IStatemachinePresentationFactory presentationFactory,
            IBindableFactory bindableFactory,
            IFittingAPICrosBiCrosHandler crosBiCrosHandler,
            IFittingAPIConnectionHandler connectionHandler,
            IFittingAPIReconfigurationHandler reconfigurationHandler,
            IFittingAPILockUnlockHandler lockUnlockHandler,
            IFittingAPIConnectionValidation connectionValidation,
            IFittingAPISessionPropertiesHandler sessionHandler,
            ICyveZoLogger logger,
            ISystemStateService systemStateService)
            : base(stringService, cyvezoDialogService, screenLayout, sideContentProvider, presentationFactory, systemStateService)
        {
            _ConnectionHandler = connectionHandler;
            _ConnectionValidation = connectionValidation;
            _SessionHandler = sessionHandler;
            _ReconfigurationHandler = reconfigurationHandler;
            _LockUnlockHandler = lockUnlockHandler;
            _BindableFactory = bindableFactory;
            _ComponentFactory = componentFactory;
            _ControlsExtendedFactory = controlsExtendedFactory;
            _Logger = logger;
            _CrosBiCrosHandler = crosBiCrosHandler;
            _Parameters = new ParameterCollection();
        }

        protected override string GetConcernedSideParameter()
        {
            return "ConnectSide";
        }

        protected override ObjectName GetHeaderTitle()
        {
            return GetString(RuntimeStrings.TechnologyLevelTitle);
        }

        /// <summary>
        /// Applies each side's stored selection, then raises the action with the shared context
        /// parameters, which by then also hold the per-side products and the combined upgrade side.
        /// </summary>
        protected override Task OnContinue()
        {
            var parameters = new ParameterCollection();
            // Starts from None; each side contributes itself only when it has a selected product,
            // so a side with no change adds nothing.
            var technologyLevelUpgradeSide = EarSide.None;
            technologyLevelUpgradeSide.Include(GetTechnologyLevelUpgradeSide(EarSide.Left, _LeftSelectedProduct));
            technologyLevelUpgradeSide.Include(GetTechnologyLevelUpgradeSide(EarSide.Right, _RightSelectedProduct));
            Context.Parameters.Add("TechnologyLevelUpgradeSide", technologyLevelUpgradeSide);
            return Context.RaiseActionPerformed(Context.Parameters);
        }

        /// <summary>
        /// Returns the side when a product was selected for it, otherwise None; as a side effect it
        /// pushes the new technology level to the handler and records the resulting product.
        /// </summary>
        private EarSide GetTechnologyLevelUpgradeSide(EarSide side, Product selectedProduct)
        {
            var actionNeeded = EarSide.None;

            if (selectedProduct != null)
            {
                // The technology level is updated first so the product read back on the next line
                // reflects the new level.
                _ConnectionHandler.UpdateTechnologyLevel(side, selectedProduct);

                // The 'as' cast yields null when the handler returns something that is not a
                // Product, and that null is still stored under the side's key.
                var connectedProduct = _ConnectionHandler.GetProductFromDeviceInformation(side) as Product;
                var property = (side == EarSide.Left ? "LeftProduct" : "RightProduct");
                Context.Parameters.Add(property, connectedProduct);
                actionNeeded = side;
            }

            return actionNeeded; 
        }

        /// <summary>
        /// Nothing is built when the container is null; the center content is added after the side
        /// containers so their view models exist when InitializeProducts triggers the side-card
        /// update.
        /// </summary>
        protected override async Task AddInteractionContentsForConcernedSide(IInteractionContentPerSide interactionContentsPerSide)
        {   
            if (interactionContentsPerSide != null)
            {
                // Only sides in ConcernedSide get a container, so GetActionContentViewModel
                // returns null for the other side and its card is skipped.
                if (ConcernedSide.ContainsSide(EarSide.Left))
                {
                    _LeftActionContentViewModel = PresentationFactory.CreateObjectItemsViewModel();
                    _LeftActionContentViewModel.Orientation = ItemOrientation.Vertical;
                    interactionContentsPerSide.Add(EarSide.Left, _LeftActionContentViewModel);
                }

                if (ConcernedSide.ContainsSide(EarSide.Right))
                {
                    _RightActionContentViewModel = PresentationFactory.CreateObjectItemsViewModel();
                    _RightActionContentViewModel.Orientation = ItemOrientation.Vertical;
                    interactionContentsPerSide.Add(EarSide.Right, _RightActionContentViewModel);
                }

                //Center
                await AddInteractionContentForCenter(interactionContentsPerSide);
            }
        }

        protected override void SetConcernedSide()
        {
            // The concerned side follows the sides actually connected, so a simulated side never
            // gets its own card.
            ConcernedSide = _ConnectionHandler.ConnectedSide;
        }

        private void AddParameter(string parameterName, object value)
        {
            _Parameters.Add(parameterName, value);
        }

        /// <summary>
        /// Builds the center title and price-point selector; the selector is built before the check
        /// below because building it is what sets _DisplayCenterPanel.
        /// </summary>
        private async Task AddInteractionContentForCenter(IInteractionContentPerSide interactionContentsPerSide)// Center Column
        {
            interactionContentsPerSide.IsVerticallyCentered = true;

            var contentViewModel = _ComponentFactory.CreateObjectItemsViewModel();

            var layoutContentViewModel = PresentationFactory.CreateLayoutContentObjectItemsContentViewModel(LayoutTypes.SubTitle);
            layoutContentViewModel.Content.Title.Text = GetString(RuntimeStrings.ChangeTechnologyLevel);

            layoutContentViewModel.HorizontalAlignment = HorizontalAlignment.Center;

            contentViewModel.AddContent(layoutContentViewModel);
            // Must be awaited before the flag check, otherwise a stale value from a previous build
            // would decide visibility.
            await AddPricePointSelection(contentViewModel);
            if (_DisplayCenterPanel)
            {
                interactionContentsPerSide.Add(EarSide.None, contentViewModel);
            }
        }

        private Task AddPricePointSelection(IObjectItemsViewModel viewModel)
        {
            return InitializeProducts(viewModel);
        }

        /// <summary>
        /// Fills the selector with the shared price points, picks an initial item by rules
        /// depending on which products exist and whether a side is fixed, then renders the side
        /// cards for that pick.
        /// </summary>
        private async Task InitializeProducts(IObjectItemsViewModel viewModel)
        {
            var currentProductLeft = GetProduct(EarSide.Left);
            var currentProductRight = GetProduct(EarSide.Right);
            
            var selectionViewModel = _ControlsExtendedFactory.CreateObjectSegmentedControlViewModel();
            
            selectionViewModel.Padding = new BindableThickness(8, 16);
            selectionViewModel.Orientation = Orientation.Horizontal;
            selectionViewModel.VerticalAlignment = VerticalAlignment.Center;
            // Each later user selection re-renders both side cards with the product held by the
            // newly selected item.
            selectionViewModel.SelectionChangedCommand = new AnalyticsDelegateCommand(async () =>
            {
                await OnTechnologyLevelChanged(((selectionViewModel.SelectedItem as ISegmentedItemViewModel<Product>)?.Content));
            }, TechnologyLevelAutomationIds.ChangeTechnologyLevel);

            // Items come only from the price points the handler reports for the current left and
            // right products together.
            var row = await _ConnectionHandler.GetIntersectedPricePointsForProducts(currentProductLeft, currentProductRight);
            
            foreach (Product product in row)
            {
                var menuItem = _ControlsExtendedFactory.CreateSegmentedItemViewModel<Product>();
                menuItem.Content = product;
                menuItem.DisplayContent = new ObjectName(-1, product.FamilyName);
                menuItem.ToolTip = new ObjectName(-1, product.FamilyName);
                // The automation id uses the None side name, since the selector is shared by both
                // ears, plus the product ID.
                menuItem.AutomationId = TechnologyLevelAutomationIds.GetTechnologyLevelItemsAutomationIds(EarSide.None.ToString(), product.ProductID);
                selectionViewModel.AddItem(menuItem);
            }
            viewModel.AddContent(selectionViewModel);
            // Default pick is the first item, or null when the list is empty; the branches below
            // may override it.
            selectionViewModel.SelectedItem = selectionViewModel.ItemsSource.FirstOrDefault();

            // With both products present the pick depends on fixed CROS transmitter, fixed level,
            // equal price points or differing price points, in that order of precedence; with one
            // product it follows the connected side.
            if ((currentProductRight != null) && (currentProductLeft != null))
            {
                // The fixed side is a CROS transmitter, so the selector starts at the flex
                // device's price point and the panel stays visible.
                if (IsFixedSideCrosTransmitter())
                {
                    var flexProduct = GetProduct(_ConnectionHandler.GetFlexDeviceSide());
                    selectionViewModel.SelectedItem = selectionViewModel.ItemsSource.FirstOrDefault(p => ((p as ISegmentedItemViewModel<Product>)?.Content).PricePoint == flexProduct.PricePoint);
                    
                    _DisplayCenterPanel = true;
                }
                else if (IsFixedTechnologyLevel())
                {
                    // Prefers the fixed side's price point; when no fixed product is found it
                    // falls back to the flex device's price point.
                    var fixedProduct = GetFixedProduct();
                    if (fixedProduct != null)
                    {
                        selectionViewModel.SelectedItem = selectionViewModel.ItemsSource.FirstOrDefault(p => ((p as ISegmentedItemViewModel<Product>)?.Content).PricePoint == fixedProduct.PricePoint);
                    }
                    else
                    {
                        var flexProduct = GetProduct(_ConnectionHandler.GetFlexDeviceSide());
                        selectionViewModel.SelectedItem = selectionViewModel.ItemsSource.FirstOrDefault(p => ((p as ISegmentedItemViewModel<Product>)?.Content).PricePoint == flexProduct.PricePoint);
                    }

                    // A fixed level cannot be changed here, so the selector is disabled and the
                    // center panel is hidden.
                    selectionViewModel.IsEnabled = false;

                    _DisplayCenterPanel = false;
                }
                else if (currentProductLeft.PricePoint == currentProductRight.PricePoint)
                {
                    // Both sides already share a price point, so the item matching it is selected.
                    selectionViewModel.SelectedItem = selectionViewModel.ItemsSource.FirstOrDefault(p => ((p as ISegmentedItemViewModel<Product>)?.Content).PricePoint == GetProduct(EarSide.Left).PricePoint);
                    _DisplayCenterPanel = true;
                }
                else
                {
                    // Both products get reassigned below; these initial values are only
                    // placeholders before the comparison.
                    var higherPpProduct = currentProductRight;
                    var lowerPpProduct = currentProductLeft;
                    // Compares the price points as bytes; e.g. left 3 and right 5 give 3, left
                    // matches, so left is tried first and right second.
                    var lowestPricePoint = Math.Min((byte)currentProductLeft.PricePoint, (byte)currentProductRight.PricePoint);
                    if (((byte)currentProductLeft.PricePoint).Equals(lowestPricePoint))
                    {
                        higherPpProduct = currentProductLeft;
                        lowerPpProduct = currentProductRight;
                    }
                    else
                    {
                        higherPpProduct = currentProductRight;
                        lowerPpProduct = currentProductLeft;
                    }

                    // First tries the item matching the product whose price point equals the
                    // smaller byte value, then the other product's.
                    selectionViewModel.SelectedItem = selectionViewModel.ItemsSource.FirstOrDefault(a => ((a as ISegmentedItemViewModel<Product>)?.Content).PricePoint == higherPpProduct.PricePoint);
                    if (selectionViewModel.SelectedItem == null)
                    {
                        selectionViewModel.SelectedItem = selectionViewModel.ItemsSource.FirstOrDefault(a => ((a as ISegmentedItemViewModel<Product>)?.Content).PricePoint == lowerPpProduct.PricePoint);
                    }

                    if (selectionViewModel.SelectedItem == null)
                    {
                        // Falls back to the first item when neither product's price point is in
                        // the shared list.
                        selectionViewModel.SelectedItem = selectionViewModel.ItemsSource.FirstOrDefault();
                    }

                    // Still null only when the list has no items, in which case the center panel
                    // is hidden.
                    if (selectionViewModel.SelectedItem == null)//SelectedItem is null in case Items source is empty or null
                    {
                        _DisplayCenterPanel = false;
                    }
                    else
                    {
                        _DisplayCenterPanel = true;
                    }
                }
            }
            else
            {
                // Only one product exists, so the item matching the connected side's product is
                // chosen.
                selectionViewModel.SelectedItem = selectionViewModel.ItemsSource.FirstOrDefault(p => ((p as ISegmentedItemViewModel<Product>)?.Content).PricePoint == GetProduct(_ConnectionHandler.ConnectedSide).PricePoint);
                _DisplayCenterPanel = true;
            }

            // Renders both side cards for the final pick; a null pick passes null, which leads to
            // the no-change card on non-fixed sides.
            await UpdateProductSideCards(((selectionViewModel?.SelectedItem as ISegmentedItemViewModel<Product>)?.Content));
        }

        private Task OnTechnologyLevelChanged(Product selectedProduct)
        {
            return UpdateProductSideCards(selectedProduct);
        }

        /// <summary>
        /// Rebuilds side cards for the selected product; None does nothing, both sides recurse
        /// right then left, and a single side clears and refills its container and records its
        /// target product.
        /// </summary>
        private async Task UpdateProductSideCards(Product selectedProduct, EarSide side = EarSide.Left | EarSide.Right)
        {
            if (side == EarSide.None)
            {
                return;
            }

            // Splits the binaural default into two monaural calls, so the work below only ever
            // runs for one ear.
            if (side == (EarSide.Left | EarSide.Right))
            {
                await UpdateProductSideCards(selectedProduct, EarSide.Right);
                await UpdateProductSideCards(selectedProduct, EarSide.Left);
                return;
            }

            if (side.IsMonaural())
            {
                // A side without a current product, or without a container, is left untouched,
                // keeping its previous selected product.
                var currentProduct = GetProduct(side);
                if (currentProduct != null)
                {
                    var actionContentViewModel = GetActionContentViewModel(side);
                    if (actionContentViewModel != null)
                    {
                        ClearActionContentViewModel(side);
                        // The fixed CROS transmitter side only shows the fixed card and keeps its
                        // selected product as it was.
                        if (IsFixedSideCrosTransmitter(side))
                        {
                            UpdateFixedAndCrosTxSideCard(actionContentViewModel);
                        }
                        else if (IsFixedTechnologyLevel(side))
                        {
                            // The fixed side shows the fixed card, but still records the matching
                            // product when the selected price point differs and is available for
                            // it.
                            UpdateFixedAndCrosTxSideCard(actionContentViewModel);
                            var product = await GetChangedPricePointProduct(currentProduct, selectedProduct);
                            if (product != null)
                            {
                                SetSelectedProduct(side, product);
                                _Logger.Log("FlexDevice", $"{side} Selected technology level for ProductId={product.ProductID}, Model={product}", XPlatform.Logging.Interfaces.Category.Info);
                            }
                        }
                        else if ((selectedProduct != null) && IsPricePointMismatch(currentProduct, selectedProduct))
                        {
                            // The title wrapper gets an attention header only when the opposite
                            // side is fixed, really connected and not a fixed CROS transmitter.
                            ILayoutContentViewModel<ILayoutContentViewModel> titleContentViewModel =
                                PresentationFactory.CreateLayoutContentViewModel<ILayoutContentViewModel>(LayoutTypes.Title);
                            if (IsFixedTechnologyLevel(side.ReturnOppositeSide()))
                            {
                                if(!IsSimulated(side.ReturnOppositeSide()))
                                {
                                    if (!IsFixedSideCrosTransmitter(side.ReturnOppositeSide()))
                                    {
                                        titleContentViewModel.Title.Text = GetFormatedObjectName(RuntimeStrings.OtherHasInheritedPricePoint, "FLEX");
                                        titleContentViewModel.Thumbnail.Content = ProgressStates.Attention;
                                        titleContentViewModel.Thumbnail.SetWidthAndHeight(MaterialAllSizes.Size6, MaterialAllSizes.Size6);
                                        titleContentViewModel.TitleContentSpacing = MaterialAllSizes.Size6;
                                    }
                                }
                            }

                            // Shows the current and target family names under an update-needed
                            // title.
                            var containerViewModel = PresentationFactory.CreateLayoutContentViewModel<IObjectItemsViewModel>(LayoutTypes.Title);
                            containerViewModel.Title.Text = GetString(RuntimeStrings.UpdateTechnologyLevelNeeded);
                            containerViewModel.Title.FontForeground = PresentationBrush.Waiting;
                            var valuesComponentViewModel = _ComponentFactory.CreateObjectItemsViewModel();
                            valuesComponentViewModel.AddContent(CreateProductFamilyNameViewModel(GetString(RuntimeStrings.CurrentHIFamily), currentProduct.FamilyName));
                            valuesComponentViewModel.AddContent(CreateProductFamilyNameViewModel(GetString(RuntimeStrings.ToHIFamily), selectedProduct.FamilyName));
                            containerViewModel.Content = valuesComponentViewModel;

                            titleContentViewModel.Content = containerViewModel;
                            var bindableContentControlViewModel = PresentationFactory.CreateBindableContentControlViewModel(titleContentViewModel);
                            actionContentViewModel.AddContent(bindableContentControlViewModel);
                                    
                            // Can return null when the current product has no variant at the
                            // selected price point; null is stored, so continue skips this side.
                            var product = await GetChangedPricePointProduct(currentProduct, selectedProduct);
                            SetSelectedProduct(side, product);
                            _Logger.Log("FlexDevice", $"{side} Selected technology level for ProductId={product?.ProductID}, Model={product}", XPlatform.Logging.Interfaces.Category.Info);
                        }
                        else
                        {
                            // Same price point or no selection: shows a no-changes card with an
                            // empty subtitle line.
                            ILayoutContentViewModel<IObjectItemsViewModel> titleContentViewModel =
                                PresentationFactory.CreateLayoutContentViewModel<IObjectItemsViewModel>(LayoutTypes.Title);
                            titleContentViewModel.Title.Text = GetString(RuntimeStrings.NoChangesDiscovered);
                            titleContentViewModel.Title.FontForeground = PresentationBrush.Waiting;

                            var valueComponentViewModel = _ComponentFactory.CreateObjectItemsViewModel();
                            var emptyTextViewModel = PresentationFactory.CreateTextViewModel(LayoutTypes.SubTitle);
                            emptyTextViewModel.Text = new ObjectName(-1, string.Empty);
                            valueComponentViewModel.AddContent(emptyTextViewModel);

                            titleContentViewModel.Content = valueComponentViewModel;
                            var bindableContentControlViewModel =
                                PresentationFactory.CreateBindableContentControlViewModel(titleContentViewModel);
                            actionContentViewModel.AddContent(bindableContentControlViewModel);
                            // Clearing the selection makes OnContinue leave this side unchanged.
                            SetSelectedProduct(side, null);
                            _Logger.Log("FlexDevice", $"{side} Selected technology level for ProductId={currentProduct.ProductID}, Model={currentProduct}", XPlatform.Logging.Interfaces.Category.Info);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds one text line made of a label run followed by an italic value run.
        /// </summary>
        private ITextViewModel CreateProductFamilyNameViewModel(object label, object productFamilyName)
        {
            var nameViewModel = PresentationFactory.CreateRunViewModel();
            nameViewModel.Text = label;

            var modelViewModel = PresentationFactory.CreateRunViewModel();
            modelViewModel.Text = productFamilyName;
            modelViewModel.FontStyle = CyveZo.Fuse3.Bindable.Interfaces.FontStyle.Italic;

            var textViewModel = PresentationFactory.CreateTextViewModel();
            textViewModel.InlineCollection = new System.Collections.ObjectModel.ObservableCollection<IBindableInlineViewModel>
                {
                    nameViewModel,
                    modelViewModel
                };
            // Without inserted spaces the label and value runs would render joined together.
            textViewModel.InsertSpacesBetweenInlines();
            textViewModel.FontForeground = PresentationBrush.Waiting;

            return textViewModel;
        }

        /// <summary>
        /// Adds a card saying the technology level is fixed, with two subtitle lines, one of them
        /// formatted with the FLEX argument.
        /// </summary>
        private void UpdateFixedAndCrosTxSideCard(IObjectItemsViewModel actionContentViewModel)
        {
            var titleContentViewModel = PresentationFactory.CreateLayoutContentViewModel<IObjectItemsViewModel>(LayoutTypes.Title);
            titleContentViewModel.Title.Text = GetString(RuntimeStrings.TechnologyLevelFixed);
            var valuesComponentViewModel = _ComponentFactory.CreateObjectItemsViewModel();

            var flexTextViewModel = PresentationFactory.CreateTextViewModel(LayoutTypes.SubTitle);
            flexTextViewModel.Text = GetFormatedObjectName(RuntimeStrings.InheritingNotFlex, "FLEX");
            valuesComponentViewModel.AddContent(flexTextViewModel);

            var fixedTextViewModel = PresentationFactory.CreateTextViewModel(LayoutTypes.SubTitle);
            fixedTextViewModel.Text = GetString(RuntimeStrings.ModelChangeAccessibility);
            valuesComponentViewModel.AddContent(fixedTextViewModel);

            titleContentViewModel.Content = valuesComponentViewModel;

            var bindableContentControlViewModel =
                PresentationFactory.CreateBindableContentControlViewModel(titleContentViewModel);
            actionContentViewModel.AddContent(bindableContentControlViewModel);
        }

        /// <summary>
        /// Returns null for any side that is not a single ear, and for a side whose container was
        /// never created.
        /// </summary>
        private IObjectItemsViewModel GetActionContentViewModel(EarSide side)
        {
            IObjectItemsViewModel actionContentViewModel = null;
            if (side.IsMonaural())
            {
                if (side == EarSide.Left)
                {
                    actionContentViewModel = _LeftActionContentViewModel;
                }
                else if (side == EarSide.Right)
                {
                    actionContentViewModel = _RightActionContentViewModel;
                }
            }

            return actionContentViewModel;
        }

        /// <summary>
        /// Dereferences the field directly, so callers first confirm through
        /// GetActionContentViewModel that the container exists.
        /// </summary>
        private void ClearActionContentViewModel(EarSide side)
        {
            if (side.IsMonaural())
            {
                if (side == EarSide.Left)
                {
                    _LeftActionContentViewModel.ClearContent();
                }
                else if (side == EarSide.Right)
                {
                    _RightActionContentViewModel.ClearContent();
                }
            }
        }

        /// <summary>
        /// Only a single ear is stored; a binaural or None side leaves both fields unchanged.
        /// </summary>
        private void SetSelectedProduct(EarSide side, Product product)
        {
            if (side.IsMonaural())
            {
                if (side == EarSide.Left)
                {
                    _LeftSelectedProduct = product;
                    return;
                }

                if (side == EarSide.Right)
                {
                    _RightSelectedProduct = product;
                }
            }
        }

        /// <summary>
        /// Looks up the format string by its id, then formats it with the argument in a second
        /// lookup.
        /// </summary>
        private ObjectName GetFormatedObjectName(string format, string arg1)
        {
            var objectNameToFormat = StringService.GetString(format);
            return StringService.GetString(objectNameToFormat, arg1);
        }

        /// <summary>
        /// Returns false when either product is null, so a missing product is never treated as a
        /// mismatch.
        /// </summary>
        private bool IsPricePointMismatch(Product currentProduct, Product selectedProduct)
        {
            var isMismatched = false;
            if ((currentProduct != null) && (selectedProduct != null))
            {
                isMismatched = currentProduct.PricePoint != selectedProduct.PricePoint;
            }

            return isMismatched;
        }

        /// <summary>
        /// Returns null when either product is null or price points already match; otherwise it
        /// returns the current product's variant at the selected price point, or null if none
        /// exists.
        /// </summary>
        private async Task<Product> GetChangedPricePointProduct(Product currentProduct, Product selectedProduct)
        {
            Product product = null;
            if ((currentProduct != null) && (selectedProduct != null))
            {
                if (currentProduct.PricePoint != selectedProduct.PricePoint)
                {
                    var row = await _ConnectionHandler.GetAllPricePointsForProduct(currentProduct);
                    product = row.FirstOrDefault(p => p.PricePoint == selectedProduct.PricePoint);
                }
            }

            return product; 
        }

        /// <summary>
        /// True only for a side outside the flex device side while the pair as a whole is fixed.
        /// </summary>
        private bool IsFixedTechnologyLevel(EarSide side)
        {
            return (IsFixedTechnologyLevel() && !_ConnectionHandler.GetFlexDeviceSide().ContainsSide(side));
        }

        /// <summary>
        /// The level counts as fixed when either side is simulated, or when both ears are connected
        /// but only one is a flex device.
        /// </summary>
        private bool IsFixedTechnologyLevel()
        {
            var isFixedTechLevel = false;
            var flexDeviceSide = _ConnectionHandler.GetFlexDeviceSide();
            var concernedSide = _ConnectionHandler.ConnectedSide;
            
            var leftIsSimulated = IsSimulated(EarSide.Left);
            var rightIsSimulated = IsSimulated(EarSide.Right);
            
            // Example: connected Left|Right with flex side Left gives true; connected Left only
            // with no simulated side gives false.
            if (leftIsSimulated || rightIsSimulated || (concernedSide.IsBinaural() && flexDeviceSide.IsMonaural()))
            {
                isFixedTechLevel = true;
            }

            return isFixedTechLevel;
        }

        /// <summary>
        /// True only for a side outside the flex device side while the non-flex side is a CROS
        /// transmitter.
        /// </summary>
        private bool IsFixedSideCrosTransmitter(EarSide side)
        {
            return (IsFixedSideCrosTransmitter() && !_ConnectionHandler.GetFlexDeviceSide().ContainsSide(side));
        }

        /// <summary>
        /// Checks whether the product on the side opposite the flex device supports CROS
        /// transmission; no product there means false.
        /// </summary>
        private bool IsFixedSideCrosTransmitter()
        {
            var isFixedCrosSide = false;

            var flexDeviceSide = _ConnectionHandler.GetFlexDeviceSide();
            var fixedSide = flexDeviceSide.ReturnOppositeSide();
            var product = GetProduct(fixedSide);

            if (product != null)// is fixed CrosTX
            {
                isFixedCrosSide = product.IsCrosTxSupported;
            }
            return isFixedCrosSide;
        }

        /// <summary>
        /// Returns null unless the level is fixed; the fixed side is the connected side minus the
        /// flex side, e.g. connected Left|Right and flex Left give Right.
        /// </summary>
        private Product GetFixedProduct()
        {
            Product fixedProduct = null;
            if (IsFixedTechnologyLevel())
            {
                var flexDeviceSide = _ConnectionHandler.GetFlexDeviceSide();
                var concernedSide = _ConnectionHandler.ConnectedSide;
                var fixedSide = concernedSide.ReturnExcluding(flexDeviceSide);
                fixedProduct = GetProduct(fixedSide);
            }

            return fixedProduct;
        }

        /// <summary>
        /// A side counts as simulated when it has a product but is not among the connected sides.
        /// </summary>
        private bool IsSimulated(EarSide side)
        {
            return GetProduct(side) != null && !_ConnectionHandler.ConnectedSide.ContainsSide(side);
        }

        /// <summary>
        /// Runs the base initialization only once; later calls do nothing.
        /// </summary>
        public override async Task InitializeAsync()
        {
            if (!IsInitializedAsync)
            {
                await base.InitializeAsync();
            }
        }

        /// <summary>
        /// Declared with 'new', so it hides rather than overrides; code reading KeepAlive through
        /// the base type gets the base member instead of this false.
        /// </summary>
        public new bool KeepAlive => false;

        /// <summary>
        /// String ids passed to GetString and GetFormatedObjectName for the screen's texts.
        /// </summary>
        private static class RuntimeStrings
        {
            public const string TechnologyLevelTitle = "11260";
            public const string NoChangesDiscovered = "11261";
            public const string UpdateTechnologyLevelNeeded = "11268";
            public const string CurrentHIFamily = "11262";
            public const string ToHIFamily = "11263";
            public const string OtherHasInheritedPricePoint = "11264";
            public const string TechnologyLevelFixed = "11265";
            public const string InheritingNotFlex = "11266";
            public const string ModelChangeAccessibility = "11267";
            public const string ChangeTechnologyLevel = "11281";
        }
    }
}
