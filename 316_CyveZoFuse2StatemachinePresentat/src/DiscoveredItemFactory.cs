/*
 * Builds the view models for hearing instruments found during discovery. CreateDiscoveredItem
 * picks an item type from the device information, fills it with an instrument image view model, a
 * receiver view model and a stack of text and icon detail lines, and then awaits the item's
 * initialization. CreatePairedListItem joins a left and a right item into one paired entry. Item
 * types are resolved from the Prism container, and child view models come from the presentation
 * factory. Text shown to the user is looked up by numeric key through the string service.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Prism.Events;
using Prism.Ioc;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.IconPack;
using CyveZo.Fuse3.Material;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.Theme;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.StatemachinePresentation.ViewModels
{
    public class DiscoveredItemFactory : IDiscoveredItemFactory
    {
        /// <summary>
        /// Dependencies passed in by the constructor and kept for the factory's lifetime; the event
        /// aggregator, config manager and session handler are stored but not read by any method
        /// here.
        /// </summary>
        private readonly CyveZo.Fuse2.StringService.Interfaces.IStringServiceManager _StringService;
        private readonly IStatemachinePresentationFactory _PresentationFactory;
        private readonly IEventAggregator _EventAggregator;
        private readonly IConfigMan _ConfigMan;
        private readonly IFittingAPIConnectionHandler _Connectionhandler;
        private readonly IFittingAPISessionPropertiesHandler _SessionPropertiesHandler;

        public DiscoveredItemFactory(StringService.Interfaces.IStringServiceManager stringService, IStatemachinePresentationFactory presentationFactory, IEventAggregator eventAggregator, IConfigMan configMan, IFittingAPIConnectionHandler connectionhandler, IFittingAPISessionPropertiesHandler sessionHandler)
        {
            _StringService = stringService;
            _PresentationFactory = presentationFactory;
            _EventAggregator = eventAggregator;
            _ConfigMan = configMan;
            _Connectionhandler = connectionhandler;
            _SessionPropertiesHandler = sessionHandler;
        }

        /// <summary>
        /// Returns null when deviceInformation is null. Otherwise the item is a
        /// DetectableReceiverSupportedItem when the device reports receiver detection, and a plain
        /// DiscoveredItem when it does not.
        /// </summary>
        public async Task<DiscoveredItem> CreateDiscoveredItem(IDeviceInformation deviceInformation, Product product, Action<DiscoveredItem, EarSide> onSideSelected)
        {
            DiscoveredItem item = null;

            if (deviceInformation is not null)
            {
                item = deviceInformation.IsDetectableReceiverSupported ? GetInstance<DetectableReceiverSupportedItem>() : GetInstance<DiscoveredItem>();

                item.Product = product;
                // The receiver view model must be on the item before the details are built,
                // because the details builder reads item.DetectableReceiverViewModel back from a
                // receiver-supported item.
                item.HearingInstrumentViewModel = CreateHearingInstrumentViewModel(deviceInformation, product);
                item.DetectableReceiverViewModel = GetDetectableReceiverViewModel(deviceInformation, product);
                item.HearingInstrumentDetailsViewModel = GetHearingInstrumentDetailsViewModel(deviceInformation, product, item, deviceInformation.ConnectedSide);
                item.IndicateFittedSide = ShouldIndicateFittedSide(deviceInformation, product);
                item.SetDeviceInformation(deviceInformation);
                item.SetSideSelectionAction(onSideSelected);
                // Awaited only after every property, the device information and the side callback
                // are set, so initialization sees a fully populated item.
                await item.InitializeAsync();
            }

            return item;
        }

        /// <summary>
        /// True for a custom device, or when the device carries any modification time other than
        /// DateTimeOffset.MinValue. For example, a non-custom device with DateModified left at
        /// MinValue gives false.
        /// </summary>
        private bool ShouldIndicateFittedSide(IDeviceInformation deviceInformation, Product product)
        {
            return product.IsCustomDevice() || deviceInformation.DateModified != DateTimeOffset.MinValue;
        }

        /// <summary>
        /// Each of the items must include one item with Side Left and one with Side Right, or First
        /// throws InvalidOperationException. When several match, the first in argument order wins.
        /// The UseOriginalSide pass runs before the sides are read, so the match uses the restored
        /// sides.
        /// </summary>
        public PairedDiscoveredListItem CreatePairedListItem(EarSide connectedSide, params DiscoveredItem[] pairedItems)
        {
            PairedDiscoveredListItem item = GetInstance<PairedDiscoveredListItem>();

            pairedItems.ToList().ForEach(item => { item.UseOriginalSide(); }); //unintentianonal side selection clean up

            item.LeftItem = pairedItems.First(x => x.Side == EarSide.Left);
            item.RightItem = pairedItems.First(x => x.Side == EarSide.Right);
            // Only EarSide.None marks the pair as having no ear connected; a connection on either
            // side leaves the flag false.
            item.NoEarsIsConnected = connectedSide == EarSide.None;
            // Called after LeftItem, RightItem and the flag are assigned, so Initialize works with
            // the final values.
            item.Initialize();

            return item;
        }

        /// <summary>
        /// Sets both the status content and the tooltip in one call. A missing view model status or
        /// missing receiver data gives the Information state with the "ensure" key. An attached
        /// receiver gives Good with the "detected" key.
        /// </summary>
        public void SetReceiverStatusViewModel(IHearingInstrumentViewModel viewModel, DetectableReceiverData receiverData)
        {
            var progressState = ProgressStates.Good;
            string toolTip = string.Empty;

            // There is no branch for a detached receiver. When both inputs are present but
            // IsReceiverAttached is not true, the state stays Good and the tooltip key stays
            // empty.
            if (viewModel?.ReceiverStatusViewModel is not null && receiverData is not null)
            {
                if (receiverData.ReceiverStatus?.IsReceiverAttached == true)
                {
                    progressState = ProgressStates.Good;
                    toolTip = RuntimeStrings.ReceiverDetected;
                }
            }
            else
            {
                progressState = ProgressStates.Information;
                toolTip = RuntimeStrings.ReceiverEnsure;
            }

            viewModel.ReceiverStatusViewModel.Content = progressState;
            // toolTip holds a string key, not display text, and the string service turns it into
            // the shown text. With no string service, the tooltip becomes null.
            viewModel.ReceiverStatusViewModel.ToolTip = _StringService?.GetString(toolTip);
        }

        /// <summary>
        /// Builds a vertical list of detail lines in fixed order: family name (possibly paired with
        /// an icon), model with form factor, then the configuration name or the receiver controls,
        /// then the serial number. A null product yields the single "Unknown" line instead.
        /// </summary>
        private IObjectItemsViewModel GetHearingInstrumentDetailsViewModel(IDeviceInformation deviceInformation, Product product, DiscoveredItem discoveredItem, EarSide side)
        {
            var content = _PresentationFactory.CreateObjectItemsViewModel();

            if (content is not null)
            {
                if (product is not null)
                {
                    if (product.FamilyName is not null)
                    {

                        var familyNameControl = CreateTextViewModel(product.FamilyName);

                        bool isAlreadyAdded = false;
                        // The icon checks are tried in order and the first match wins: bimodal,
                        // then CROS, then flex, then OTC. A product that is both bimodal and CROS
                        // therefore shows only the bimodal icon.
                        if (product.IsBimodalDedicatedProduct())
                        {
                            var imageControl = _PresentationFactory.CreateDeviceIconViewModel(IconTypes.Callano, "BIMODAL", MaterialAllSizes.Small, false);
                            imageControl.IsVisible = true;

                            var textAndIcon = _PresentationFactory.CreateObjectItemsViewModel();
                            textAndIcon.Orientation = ItemOrientation.Horizontal;
                            textAndIcon.Spacing = MaterialAllSizes.XSmall;
                            textAndIcon.AddContent(familyNameControl);
                            textAndIcon.AddContent(imageControl);
                            textAndIcon.Items.HorizontalAlignment = HorizontalAlignment.Center;
                            textAndIcon.IsVisible = true;
                            content.AddContent(textAndIcon);
                            isAlreadyAdded = true;
                        }
                        else if (product.IsCrosTxSupported)
                        {
                            // The CROS icon side comes from the side argument, which
                            // CreateDiscoveredItem passes as the device's connected side. Any side
                            // other than Left picks the right-person icon.
                            var imageControl = _PresentationFactory.CreateDeviceIconViewModel(side == EarSide.Left ? IconTypes.CrosBiCrosLeftIconPerson : IconTypes.CrosBiCrosRightIconPerson, "CROS", MaterialAllSizes.Small, false);
                            imageControl.IsVisible = true;

                            var textAndIcon = _PresentationFactory.CreateObjectItemsViewModel();
                            textAndIcon.Orientation = ItemOrientation.Horizontal;
                            textAndIcon.Spacing = MaterialAllSizes.XSmall;
                            textAndIcon.AddContent(familyNameControl);
                            textAndIcon.AddContent(imageControl);
                            textAndIcon.Items.HorizontalAlignment = HorizontalAlignment.Center;
                            textAndIcon.IsVisible = true;
                            content.AddContent(textAndIcon);
                            isAlreadyAdded = true;
                        }
                        else if (_Connectionhandler.IsFlexDevice(deviceInformation))
                        {
                            var imageControl = _PresentationFactory.CreateDeviceIconViewModel(deviceInformation.ConnectedSide == EarSide.Left ? IconTypes.HiRieFlexLeft : IconTypes.HiRieFlexRight, "FLEX", MaterialAllSizes.Small, false);
                            imageControl.IsVisible = true;

                            var imageAndText = _PresentationFactory.CreateObjectItemsViewModel();
                            // Flex and OTC stack the name and icon vertically in reverse order and
                            // left-aligned. Bimodal and CROS place them side by side and centered.
                            imageAndText.Orientation = ItemOrientation.VerticalReverse;
                            imageAndText.Spacing = MaterialAllSizes.XSmall;
                            imageAndText.Items.HorizontalAlignment = HorizontalAlignment.Left;
                            imageAndText.AddContent(familyNameControl);
                            imageAndText.AddContent(imageControl);
                            imageAndText.IsVisible = true;
                            content.AddContent(imageAndText);
                            isAlreadyAdded = true;
                        }
                        else if (product.IsOTCDevice())
                        {
                            var imageControl = _PresentationFactory.CreateDeviceIconViewModel(deviceInformation.ConnectedSide == EarSide.Left ? IconTypes.HiOTCLeft : IconTypes.HiOTCRight, "OTC", MaterialAllSizes.Small, false);
                            imageControl.IsVisible = true;

                            var imageAndText = _PresentationFactory.CreateObjectItemsViewModel();
                            imageAndText.Orientation = ItemOrientation.VerticalReverse; 
                            imageAndText.Spacing = MaterialAllSizes.XSmall;
                            imageAndText.Items.HorizontalAlignment = HorizontalAlignment.Left;
                            imageAndText.AddContent(familyNameControl);
                            imageAndText.AddContent(imageControl);
                            imageAndText.IsVisible = true;
                            content.AddContent(imageAndText);
                            isAlreadyAdded = true;
                        }


                        // Without a matching icon case, the family name is added alone as a single
                        // text line.
                        if (!isAlreadyAdded)
                        {
                            content.AddContent(familyNameControl);
                        }
                    }

                    if (product.ModelName is not null)
                    {
                        if (product.FormFactorName is not null)
                        {
                            // Form factor is wrapped in parentheses as a second run. For example,
                            // a model name M with form factor F becomes the runs "M" and "(F)",
                            // which are shown with a space between them.
                            content.AddContent(CreateTextViewModel(product.ModelName!, $"({product.FormFactorName})"));
                        }
                        else
                        {
                            content.AddContent(CreateTextViewModel(product.ModelName));
                        }
                    }

                    // Devices without receiver detection show a configuration name. Otherwise,
                    // only a DetectableReceiverSupportedItem contributes its receiver view model
                    // and progress state, each only when it is non-null.
                    if (deviceInformation is not null && !deviceInformation.IsDetectableReceiverSupported)
                    {
                        ObjectName? productConfigurationName = GetProductConfigurationName(product);
                        if (productConfigurationName is not null)
                        {
                            content.AddContent(CreateTextViewModel(productConfigurationName));
                        }
                    }
                    else
                    {
                        if (discoveredItem is DetectableReceiverSupportedItem detectableReceiverItem)
                        {
                            if (detectableReceiverItem.DetectableReceiverViewModel is not null)
                            {
                                content.AddContent(detectableReceiverItem.DetectableReceiverViewModel);
                            }

                            if (detectableReceiverItem.ReceiverProgressState is not null)
                            {
                                content.AddContent(detectableReceiverItem.ReceiverProgressState);
                            }
                        }
                    }


                    // The serial line has two runs, the localized label and the number itself. It
                    // is skipped when the serial is null, empty or whitespace.
                    if (!string.IsNullOrWhiteSpace(deviceInformation.SerialNumber))
                    {
                        content.AddContent(CreateTextViewModel(_StringService.GetString("7632"/* SN */), deviceInformation.SerialNumber));
                    }
                }
                else
                {
                    content.AddContent(CreateTextViewModel(_StringService.GetString("4034"/* Unknown */)));
                }
            }

            return content;
        }

        /// <summary>
        /// A null items array returns the control with no text set. One item gives plain text. Two
        /// or more give one run per non-null item, so a call with a null middle value produces only
        /// two runs.
        /// </summary>
        private ITextViewModel CreateTextViewModel(params object[] items)
        {
            var control = _PresentationFactory?.CreateTextViewModel(LayoutTypes.Information);

            if(items is not null) // from here on we know that all items is an object and not null.
            {
                // Only one item it should be the entire text and should EXACTLY (including any whitespace chars) match what is on the tooltip.
                if (items.Length == 1)
                {
                    control.Text = items[0];

                    control.IsTextBoundToToolTip = true;
                }
                else
                {
                    // Multiple items, it should be their respecifc parts and not match the tooltip itself.
                    control.InlineCollection = new ObservableCollection<IBindableInlineViewModel>();

                    for(int i = 0; i < items.Length; i++)
                    {
                        var item = items[i];
                        if(item is not null)
                        {
                            var runControl = _PresentationFactory.CreateRunViewModel(LayoutTypes.Information);
                            runControl.Text = item;
                            control.InlineCollection.Add(runControl);
                        }
                    }

                    // The runs are refreshed first and only then spaced, so the spaces are
                    // inserted between the runs that were just added.
                    control.RefreshInlines();

                    control.InsertSpacesBetweenInlines();

                    control.IsTextBoundToToolTip = true;
                }
            }

            return control;
        }

        /// <summary>
        /// A receiver view model is always created and returned. Receiver data is pushed into it
        /// only when the product supports receiver detection, and the data may be null when any
        /// link in the chain is missing.
        /// </summary>
        private IDetectableReceiverViewModel GetDetectableReceiverViewModel(IDeviceInformation deviceInformation, Product product)
        {
            var control = _PresentationFactory.CreateReceiverViewModel();

            if (product?.IsDetectableReceiverSupported == true)
            {
                control.SetReceiverData(deviceInformation?.ReceiverData?.CurrentReceiverData);
            }

            return control;
        }

        /// <summary>
        /// Caching is switched off on every view model before it is filled. With a null product or
        /// null device information, the view model is returned with no image paths or side set.
        /// </summary>
        public IHearingInstrumentViewModel CreateHearingInstrumentViewModel(IDeviceInformation deviceInformation, Product product)
        {
            IHearingInstrumentViewModel viewModel = _PresentationFactory.CreateHearingInstrumentViewModel();
            viewModel.SetCache(false);

            if (product is not null && deviceInformation is not null)
            {
                IUIDeviceImagePaths imagePaths;
                // The side drives which image set is shown. For example, a receiver-supported
                // product whose receiver data says Left uses the left images even if the connected
                // side differs. With no receiver data, it falls back to the connected side.
                var side = product.IsDetectableReceiverSupported && deviceInformation.ReceiverData is not null ? deviceInformation.ReceiverData.InitialReceiverSide : deviceInformation.ConnectedSide;
                imagePaths = product.GetDeviceImagePaths(side);
                viewModel.SetHearingInstrumentViewModel(imagePaths, product.ReceiverDetailsPosition, null, side);

                if (product.IsDetectableReceiverSupported)
                {
                    // Receiver status is set only for receiver-supported products, after the
                    // images are set on the same view model.
                    SetReceiverStatusViewModel(viewModel, deviceInformation.ReceiverData);
                }
            }

            return viewModel;
        }

        /// <summary>
        /// The localized "Standard" text is used only when the product is legacy, legacy-open and
        /// currently in the normal-power open configuration. Otherwise the name comes from the
        /// calibration, and it is null when no calibration is found.
        /// </summary>
        private ObjectName GetProductConfigurationName(Product product)
        {
            bool isStandard = product.IsLegacy
                              && product.IsLegacyOpenDevice
                              && product.CurrentDeviceConfig == DeviceConfiguration.NormalPowerOpen;

            return isStandard ? _StringService.GetString(RuntimeStrings.Standard) : ProductDeviceCalibration(product)?.DeviceConfigName;
        }

        /// <summary>
        /// Prefers the current calibration. When that is null, it falls back to the first power
        /// level, and it returns null when neither exists.
        /// </summary>
        private IDeviceCalibration ProductDeviceCalibration(Product product)
        {
            var deviceCalibration = product.CurrentDeviceCalibration;

            if (deviceCalibration is null && product.DevicePowerLevels?.Any() == true)
            {
                deviceCalibration = product.DevicePowerLevels.FirstOrDefault();
            }

            return deviceCalibration;
        }

        /// <summary>
        /// Numeric keys handed to the string service, which returns the display text for each.
        /// </summary>
        private static class RuntimeStrings
        {
            public const string ReceiverEnsure = "10419";
            public const string ReceiverVerify = "10420";
            public const string ReceiverDetected = "10421";
            public const string ReceiverChanged = "10482";
            public const string Standard = "3390";
            public const string UnknownInstrument = "4034";
            public const string SN = "7632";
        }

        /// <summary>
        /// Resolves through the static Prism container, so every requested type must be registered
        /// there before the factory is used.
        /// </summary>
        private T GetInstance<T>()
        {
            return ContainerLocator.Container.Resolve<T>();
        }
    }
}
