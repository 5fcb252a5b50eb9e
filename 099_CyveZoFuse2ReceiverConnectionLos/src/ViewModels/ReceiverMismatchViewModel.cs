/*
 * Builds the screen shown when an ear's receiver differs from the recorded one, and lets the user
 * either recalibrate DFS or continue. CreateUserIteractionContentsCollection adds one block for
 * both ears with a title, a recalibration notice and the base's ReceiverTypeMismatch content.
 * GetCustomContent adds per-ear From/To panels, with the old receiver struck through. Both footer
 * actions run the same steps over state held in the base, the products and Context.Parameters:
 * copy the device configuration into the products, clear DFS where the type changed, mark
 * ConfigMismatch, reconfigure, then accept the new receiver data. ConcernedSide, widened in
 * SetConcernedSide, decides which ears are accepted.
 */
using Prism.Commands;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.ReceiverConnectionLost.ViewModels.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StatemachinePresentation;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Material;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.Theme;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.HardwareExtensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using TextDecorations = CyveZo.Fuse3.Bindable.Interfaces.TextDecorations;
using CyveZo.Fuse2.UICommon;
using Prism.Events;

namespace CyveZo.Fuse2.ReceiverConnectionLost.ViewModels
{
    public class ReceiverMismatchViewModel : ReceiverBaseViewModel, IReceiverMismatchViewModel
    {
        #region Private Member Variables
        /// <summary>
        /// Accepts replaced receiver data per ear, supplies ConnectedSide for the accepted event,
        /// and gives each device's current configuration to SetProductConfiguration.
        /// </summary>
        private readonly IFittingAPIConnectionHandler _ConnectionHandler;
        /// <summary>
        /// Writes accepted receiver data to each device and performs the reconfigure for both
        /// products.
        /// </summary>
        private readonly IFittingAPIReconfigurationHandler _ReconfigurationHandler;
        /// <summary>
        /// Marks ears as ConfigMismatch and runs the directionality check after acceptance.
        /// </summary>
        private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
        /// <summary>
        /// Runs ProcessDFSFeatures for ears whose receiver type changed.
        /// </summary>
        private readonly IFittingAPIProgramsHandler _ProgramsHandler;
        #endregion

        #region Protected Properties
        /// <summary>
        /// Queried per ear for existing DFS data, and clears it for the ears that have it.
        /// </summary>
        protected IFittingAPIDfsCalibrationHandler DfsCalibrationHandler { get; set; }
        #endregion

        #region Public Properties
        /// <summary>
        /// Selects the title: false gives the receiver-detected text with a Good thumbnail, true
        /// gives the changed-last-session text with an Error thumbnail.
        /// </summary>
        public bool IsSetForReceiverChanged { get; set; }
        #endregion

        /// <summary>
        /// The connection and reconfiguration handlers also go to the base, but are kept here for
        /// acceptance and reconfigure; the session, programs and DFS handlers are used only by this
        /// class.
        /// </summary>
        public ReceiverMismatchViewModel(IStringServiceManager stringService, ICyveZoDialogService cyvezoDialogService, IStateMachineScreenLayout screenLayout, IInstrumentSideContentProvider sideContentProvider, IStatemachinePresentationFactory statemachinePresentationFactory, IFittingAPIConnectionHandler connectionHandler, IEventAggregator eventAggregator, IPresentationFactory presentationFactory, IComponentFactory componentFactory, IBindableFactory bindableFactory, IFittingAPIReconfigurationHandler reconfigurationHandler, IFittingAPIProgramsHandler programsHandler, IFittingAPISessionPropertiesHandler sessionHandler, IFittingAPIDfsCalibrationHandler dfsCalibrationHandler, IFittingAPIPhysicalPropertiesHandler physicalProperties, IConfigMan configMan) : base(stringService, cyvezoDialogService, screenLayout, sideContentProvider, statemachinePresentationFactory, connectionHandler, eventAggregator, presentationFactory, componentFactory, bindableFactory, physicalProperties, reconfigurationHandler, configMan)
        {
            _ConnectionHandler = connectionHandler;
            _ReconfigurationHandler = reconfigurationHandler;
            _SessionHandler = sessionHandler;
            DfsCalibrationHandler = dfsCalibrationHandler;
            _ProgramsHandler = programsHandler;
        }

        /// <summary>
        /// Appends a single entry keyed to EarSide.Both, so the title and message appear once
        /// instead of per ear. The nesting is allContents, then the bindable bcTitleMessage, then
        /// title, whose vertical content stacks the recalibration message above
        /// ReceiverTypeMismatch.
        /// </summary>
        protected override async Task<IList<IInteractionContentPerSide>> CreateUserIteractionContentsCollection()
        {
            IList<IInteractionContentPerSide> ret = await base.CreateUserIteractionContentsCollection();
            IInteractionContentPerSide bothSideInteractionContent = PresentationFactory.CreateInteractionContentsPerSide();

            ILayoutContentViewModel<IObjectItemsViewModel> title = PresentationFactory.CreateLayoutContentViewModel<IObjectItemsViewModel>(LayoutTypes.Title);
            if (!IsSetForReceiverChanged)
            {
                title.Title.Text = GetString(RuntimeStrings.ReceiverDetected);
                title.Thumbnail.Content = ProgressStates.Good;
            }
            else
            {
                title.Title.Text = GetString(RuntimeStrings.ReceiverChangedLastSession);
                title.Thumbnail.Content = ProgressStates.Error;
            }
            IObjectItemsViewModel titleAndMessageContent = PresentationFactory.CreateObjectItemsViewModel();
            titleAndMessageContent.Orientation = ItemOrientation.Vertical;
            ILayoutViewModel message = PresentationFactory.CreateLayoutViewModel(LayoutTypes.Information);
            // The text says recalibration is required when any type-changed ear now has a MaRIE
            // receiver, and recommended otherwise. The Warning thumbnail is the same in both
            // cases.
            message.Title.Text = GetRecalibrationSupportText();
            message.Thumbnail.Content = ProgressStates.Warning;
            titleAndMessageContent.AddContent(message);
            titleAndMessageContent.AddContent(ReceiverTypeMismatch);
            title.Content = titleAndMessageContent;
            var bcTitleMessage = PresentationFactory.CreateBindableContentControlViewModel(title, true);
            IObjectItemsViewModel allContents = PresentationFactory.CreateObjectItemsViewModel();
            allContents.Orientation = ItemOrientation.Vertical;
            allContents.AddContent(bcTitleMessage);
            bothSideInteractionContent.Add(EarSide.Both, allContents);
            ret.Add(bothSideInteractionContent);
            return ret;
        }

        /// <summary>
        /// Identifiers handed to GetString to look up display text; this class uses them only as
        /// lookup keys.
        /// </summary>
        private class RuntimeStrings
        {
            public const string DetectReceiver = "10478";
            public const string ReceiverNotDetected = "10385";
            public const string ReceiverNotDetectedMessage = "10386";
            public const string LastDetectedReceiver = "10494";
            public const string SN = "7632";
            public const string Detecting = "9741";
            public const string ReceiverChanged = "10482";
            public const string RightInstrument = "7560";
            public const string LeftInstrument = "7561";
            public const string ReceiverDetected = "10421";
            public const string ReturnToFitting = "9304";
            public const string RecalibrateDFS = "10549";
            public const string Continue = "4135";
            public const string RecalibrationIsRequiredForTypeChange = "10550";
            public const string RecalibrationRecommendedMessage = "10474";
            public const string ReceiverChangedLastSession = "10470";
            public const string From = "10481";
            public const string To = "10480";
        }

        /// <summary>
        /// The only per-ear content this screen adds is the receiver-changed panel.
        /// </summary>
        protected override List<object> GetCustomContent(EarSide side)
        {
            List<object> contents = new List<object>();
            contents.AddRange(GetReceiverChangedContent(side));
            return contents;
        }

        private List<object> GetReceiverChangedContent(EarSide side)
        {
            List<object> content = new List<object>();

            var connectedContent = GetReceiverChangedContentForDisplay(side);
            content.Add(connectedContent);
            // The panel is added to the list before it is filled, which is harmless because
            // SetReceiverChangedInstrumentDetails fills the same inner items object that the added
            // panel holds.
            SetReceiverChangedInstrumentDetails(side, connectedContent.Content.Content);

            return content;
        }

        /// <summary>
        /// Returns an empty Error-marked panel whose inner items wrap horizontally, so the From and
        /// To blocks added later sit side by side when there is room.
        /// </summary>
        private IBindableContentControlViewModel<ILayoutContentViewModel<IObjectItemsViewModel>> GetReceiverChangedContentForDisplay(EarSide side)
        {
            var recentContent = PresentationFactory.CreateLayoutContentViewModel<IObjectItemsViewModel>(LayoutTypes.Information);
            recentContent.Title.Text = GetString(RuntimeStrings.ReceiverChanged);
            recentContent.Thumbnail.Content = ProgressStates.Error;
            var objectItems = ComponentFactory.CreateObjectItemsViewModel();
            objectItems.Orientation = ItemOrientation.HorizontalWrap;
            objectItems.Spacing = MaterialAllSizes.Size2;
            recentContent.Content = objectItems;

            var bcRecentContent = PresentationFactory.CreateBindableContentControlViewModel(recentContent, true);

            return bcRecentContent;
        }

        /// <summary>
        /// Adds two blocks in order, From then To. From holds GetOriginalReceiverData with its
        /// thumbnail removed and its title and text items struck through. To holds
        /// GetCurrentReceiverDisplayContent under a Good thumbnail on the outer layout; here
        /// originalLayout carries the To label and the current receiver's content.
        /// </summary>
        private void SetReceiverChangedInstrumentDetails(EarSide side, IObjectItemsViewModel instrumentDetailsContent)
        {
            var changedLayout = PresentationFactory.CreateLayoutContentViewModel<IBindableContentControlViewModel<ILayoutContentViewModel<IObjectItemsViewModel>>>(LayoutTypes.Information);
            changedLayout.Title.Text = GetString(RuntimeStrings.From);
            var changedContentControl = PresentationFactory.CreateBindableContentControlViewModel(changedLayout, true);

            var originalContent = GetOriginalReceiverData(side);
            originalContent.Content.Thumbnail.Content = null;
            originalContent.Content.Title.TextDecorations = TextDecorations.Strikethrough;

            var changedLayoutItems = originalContent.Content.Content;
            // OfType leaves items that are not ITextViewModel unstruck. ToList is needed because
            // ForEach is a List method, not a LINQ one.
            changedLayoutItems.Items.ItemsSource.OfType<ITextViewModel>().ToList().ForEach(x => x.TextDecorations = TextDecorations.Strikethrough);
            changedLayout.Content = originalContent;
            instrumentDetailsContent.AddContent(changedContentControl);

            var originalLayout = PresentationFactory.CreateLayoutContentViewModel<IBindableContentControlViewModel<ILayoutContentViewModel<IObjectItemsViewModel>>>(LayoutTypes.Information);
            originalLayout.Title.Text = GetString(RuntimeStrings.To);
            originalLayout.Thumbnail.Content = ProgressStates.Good;
            var originalContentControl = PresentationFactory.CreateBindableContentControlViewModel(originalLayout, true);

            var currentContent = GetCurrentReceiverDisplayContent(side);
            currentContent.Content.Thumbnail.Content = null;
            originalLayout.Content = currentContent;
            instrumentDetailsContent.AddContent(originalContentControl);
        }

        /// <summary>
        /// The base decides the starting side first. That side is then combined with the ears where
        /// a different receiver is attached and the ears where the receiver changed, so
        /// AcceptReceiverData covers all of them.
        /// </summary>
        protected override void SetConcernedSide()
        {
            base.SetConcernedSide();
            ConcernedSide = ConcernedSide.GetCombinedSide(GetDifferentReceiverAttachedSide());
            ConcernedSide = ConcernedSide.GetCombinedSide(GetReceiverChangedSide());
        }

        protected override void SetUpFooter()
        {
            // Clearing first keeps a repeated setup from stacking duplicate buttons.
            ScreenLayout.FooterViewModel.RemoveAll();
            // CanExecute is !IsBusy, and ObservesProperty re-evaluates it whenever IsBusy changes,
            // so setting IsBusy at the start of either action disables both buttons.
            var reCalibrate = PresentationFactory.CreateFooterItem(new DelegateCommand(async () => await OnReCalibrate(), () => !IsBusy).ObservesProperty(() => IsBusy), GetString(RuntimeStrings.RecalibrateDFS), null, null, "", FooterButtonType.Primary);
            ScreenLayout.FooterViewModel.AddFooterItem(reCalibrate);
            //if No Receiver Device Changed
            if (GetReceiverTypeChangedSide().IsNoEars() && GetReceiverPowerLevelChangedSide().IsNoEars())
            {
                // Continue exists only when no ear changed receiver type or power level. If either
                // changed on any ear, Recalibrate DFS is the only button.
                var accept = PresentationFactory.CreateFooterItem(new DelegateCommand(async () => await OnContinue(), () => !IsBusy).ObservesProperty(() => IsBusy), GetString(RuntimeStrings.Continue), null, null, "", FooterButtonType.Primary);
                ScreenLayout.FooterViewModel.AddFooterItem(accept);
            }
        }

        /// <summary>
        /// For each ear in ConcernedSide, left before right, the replacement is accepted in the
        /// connection handler before it is written to the device. Listeners are notified only after
        /// both ears are handled, and directionality is verified last.
        /// </summary>
        private async Task AcceptReceiverData()
        {
            if (ConcernedSide.ContainsSide(EarSide.Left))
            {
                _ConnectionHandler.AcceptReplacedReceiverData(EarSide.Left);
                await _ReconfigurationHandler.SetAcceptedDetectableReceiverDataOnDevice(EarSide.Left);
            }
            if (ConcernedSide.ContainsSide(EarSide.Right))
            {
                _ConnectionHandler.AcceptReplacedReceiverData(EarSide.Right);
                await _ReconfigurationHandler.SetAcceptedDetectableReceiverDataOnDevice(EarSide.Right);
            }

            // The event is published on the UI dispatcher thread. When already on it, it is raised
            // directly; otherwise it is queued at Send priority and awaited, so verification does
            // not start before publishing.
            if (Application.Current.Dispatcher.CheckAccess())
            {
                RaiseReceiverAcceptedEvent();
            }
            else
            {
                await Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Send, new Action(() =>
                {
                    RaiseReceiverAcceptedEvent();
                }));
            }

            await _SessionHandler?.VerifyDirectionalityValues();
        }

        private void RaiseReceiverAcceptedEvent()
        {
            // The payload is the connection handler's ConnectedSide, not ConcernedSide. Nothing is
            // published when EventAggregator is null.
            EventAggregator?.GetEvent<ReceiverAcceptedEvent>().Publish(_ConnectionHandler.ConnectedSide);
        }

        /// <summary>
        /// For each connected ear that has a product, ReconfigureDeviceConfig becomes the device's
        /// CurrentConfiguration. If the device information or its configuration is null, the
        /// existing value is kept.
        /// </summary>
        private void SetProductConfiguration()
        {
            if (_ConnectionHandler != null)
            {
                var deviceConfig = _ConnectionHandler.ConnectedSide;
                if (deviceConfig.ContainsSide(EarSide.Left))
                {
                    var product = GetProduct(EarSide.Left);
                    if (product != null)
                    {
                        product.ReconfigureDeviceConfig = _ConnectionHandler.GetDeviceInformation(EarSide.Left)?.CurrentConfiguration ?? product.ReconfigureDeviceConfig;
                    }
                }
                if (deviceConfig.ContainsSide(EarSide.Right))
                {
                    var product = GetProduct(EarSide.Right);
                    if (product != null)
                    {
                        product.ReconfigureDeviceConfig = _ConnectionHandler.GetDeviceInformation(EarSide.Right)?.CurrentConfiguration ?? product.ReconfigureDeviceConfig;
                    }
                }
            }
        }

        /// <summary>
        /// The order matters. The product gets the device's current configuration before any
        /// reconfigure reads it. DFS is cleared before the session is marked ConfigMismatch and
        /// before reconfiguring. The new receiver is accepted last, so the event listeners see the
        /// final state.
        /// </summary>
        protected override async Task OnContinue()
        {
            // This also greys out both footer commands through their CanExecute.
            IsBusy = true;
            SetProductConfiguration();
            await ProcessCalibrationOnReceiverTypeChanged();
            SetConfigurationMismatchIfRequired();
            await ReconfigureIfRequired().ConfigureAwait(true);
            await AcceptReceiverData().ConfigureAwait(true);

            // The null parameter set is what tells this path apart from OnReCalibrate, which
            // passes CalibrationRequested. The ClearDfsSide, ReceiverChangedSide and
            // ReconfigureSide values are already in Context.Parameters at this point.
            await Context.RaiseActionPerformed(null);
            await base.OnContinue();
        }

        /// <summary>
        /// A disconnect on any ear while this screen is shown hands over to the connection-lost
        /// flow. If Context is not an IReceiverConnectionLostContext, nothing further happens.
        /// </summary>
        protected override void OnReceiverStatusChanged(EarSide side)
        {
            base.OnReceiverStatusChanged(side);

            if (IsReceiverDisconnected(side))
            {
                if (!(Context is IReceiverConnectionLostContext context))
                {
                    return;
                }

                // The override is synchronous, so the task is completed through the Await
                // extension instead of an await.
                context.InitiateReceiverConnectionLoss().Await();
            }
        }

        /// <summary>
        /// Disconnected means receiver data exists but has no current receiver. Missing device
        /// information or ReceiverData counts as not disconnected.
        /// </summary>
        private bool IsReceiverDisconnected(EarSide side)
        {
            var receiverData = (GetDeviceInformation(side))?.ReceiverData;
            return receiverData != null && receiverData.CurrentReceiverData == null;
        }

        /// <summary>
        /// Only ears whose receiver type changed are checked; because &amp;&amp; short-circuits,
        /// ears without a change never query DoesHIorSessionHaveDFS. ClearDFS runs and ClearDfsSide
        /// is stored only when clearDFSSide is not EarSide.None. ProcessDFSFeatures, by contrast,
        /// runs for every type-changed ear whether or not DFS existed.
        /// </summary>
        protected virtual async Task ProcessCalibrationOnReceiverTypeChanged()
        {
            var sideReceiverTypeChanged = GetReceiverTypeChangedSide();
            var clearDFSSide = EarSide.None;
            if (sideReceiverTypeChanged.ContainsSide(EarSide.Left) && await DfsCalibrationHandler.DoesHIorSessionHaveDFS(EarSide.Left))
            {
                clearDFSSide.Include(EarSide.Left);
            }
            if (sideReceiverTypeChanged.ContainsSide(EarSide.Right) && await DfsCalibrationHandler.DoesHIorSessionHaveDFS(EarSide.Right))
            {
                clearDFSSide.Include(EarSide.Right);
            }
            if (!clearDFSSide.IsNoEars())
            {
                await DfsCalibrationHandler.ClearDFS(clearDFSSide);
                this.Context.Parameters.Add("ClearDfsSide", clearDFSSide);
            }

            if (!sideReceiverTypeChanged.IsNoEars())
            {
                await _ProgramsHandler.ProcessDFSFeatures(sideReceiverTypeChanged, false);
            }
        }

        /// <summary>
        /// Runs the same steps as OnContinue, but marks ConfigMismatch before the DFS step. It
        /// passes a fresh collection with CalibrationRequested set to true, and does not call
        /// base.OnContinue.
        /// </summary>
        private async Task OnReCalibrate()
        {
            this.IsBusy = true;
            var parameters = new ParameterCollection();
            parameters.Add("CalibrationRequested", true);
            SetProductConfiguration();
            SetConfigurationMismatchIfRequired();
            await ProcessCalibrationOnReceiverTypeChanged();
            await ReconfigureIfRequired().ConfigureAwait(true);
            await AcceptReceiverData().ConfigureAwait(true);
            await this.Context.RaiseActionPerformed(parameters);
        }

        /// <summary>
        /// Returns the type-changed ears that now carry a MaRIE receiver and flags
        /// CalibrationRequiredForMaRIE on them. A binaural result is split so each ear is checked
        /// on its own; for example, Both with MaRIE only on the right returns the result of
        /// including Right into EarSide.None.
        /// </summary>
        private EarSide SetCalibrationRequiredIfTypeChangedToMaRIEOnSide()
        {
            var sides = GetReceiverTypeChangedSide();
            if (sides == EarSide.None)
            {
                return EarSide.None;
            }
            if (sides.IsBinaural())
            {
                EarSide changedSide = EarSide.None;
                changedSide.Include(SetCalibrationRequiredIfTypeChangedToMaRIE(EarSide.Left));
                changedSide.Include(SetCalibrationRequiredIfTypeChangedToMaRIE(EarSide.Right));
                return changedSide;
            }

            return SetCalibrationRequiredIfTypeChangedToMaRIE(sides);
        }

        /// <summary>
        /// Works only for a single ear; any other value returns EarSide.None. It sets the flag and
        /// returns the side only when that ear's current receiver is MaRIE.
        /// </summary>
        private EarSide SetCalibrationRequiredIfTypeChangedToMaRIE(EarSide side)
        {
            if (side.IsMonaural())
            {
                var receiverData = GetProductInformation(side)?.DeviceInformation?.ReceiverData;
                if (receiverData?.CurrentReceiverData != null)
                {
                    if (receiverData.CurrentReceiverData.ReceiverType == ReceiverType.MaRIE)
                    {
                        receiverData.CalibrationRequiredForMaRIE = true;
                        return side;
                    }
                }
            }
            return EarSide.None;
        }

        /// <summary>
        /// The text is chosen by whether any type-changed ear now carries a MaRIE receiver.
        /// </summary>
        private ObjectName GetRecalibrationSupportText()
        {
            ObjectName ret = null;
            if (ReceiverTypeChangedToMaRIE())
            {
                ret = GetString(RuntimeStrings.RecalibrationIsRequiredForTypeChange);
            }
            else
            {
                ret = GetString(RuntimeStrings.RecalibrationRecommendedMessage);
            }

            return ret;
        }

        private bool ReceiverTypeChangedToMaRIE()
        {
            var sides = GetReceiverTypeChangedSide();
            if (sides == EarSide.None)
            {
                return false;
            }
            return ReceiverTypeChangedToMaRIE(sides);
        }
        /// <summary>
        /// Both is split into left then right, and || stops after the first ear that is MaRIE.
        /// Missing receiver data gives false, and a null current receiver also compares false.
        /// </summary>
        private bool ReceiverTypeChangedToMaRIE(EarSide side)
        {
            if (side == EarSide.Both)
            {
                return ReceiverTypeChangedToMaRIE(EarSide.Left) || ReceiverTypeChangedToMaRIE(EarSide.Right);
            }
            var receiverData = GetProductInformation(side)?.DeviceInformation?.ReceiverData;
            if (receiverData == null)
            {
                return false;
            }
            return (receiverData.CurrentReceiverData?.ReceiverType == ReceiverType.MaRIE);
        }

        /// <summary>
        /// Both parameters are stored even when no reconfigure follows, and both hold
        /// ConcernedSide. When either ear needs it, one call reconfigures both products, right
        /// before left, with true.
        /// </summary>
        protected virtual Task ReconfigureIfRequired()
        {
            this.Context.Parameters.Add("ReceiverChangedSide", this.ConcernedSide);
            this.Context.Parameters.Add("ReconfigureSide", this.ConcernedSide);
            if (!IsReconfigureRequired(EarSide.Left) && !IsReconfigureRequired(EarSide.Right))
            {
                return Task.CompletedTask;
            }
            return _ReconfigurationHandler.Reconfigure(GetProduct(EarSide.Right), GetProduct(EarSide.Left), true);
        }

        /// <summary>
        /// A changed type or power level marks that ear as ConfigMismatch until it has been
        /// reconfigured.
        /// </summary>
        private void SetConfigurationMismatchIfRequired()
        {
            // Uses the same IsReconfigureRequired test as ReconfigureIfRequired, so exactly the
            // ears that will be reconfigured are marked.
            if (IsReconfigureRequired(EarSide.Left))
            {
                _SessionHandler.SetInstrumentConnectionStatus(EarSide.Left, InstrumentConnectionStatus.ConfigMismatch);
            }
            if (IsReconfigureRequired(EarSide.Right))
            {
                _SessionHandler.SetInstrumentConnectionStatus(EarSide.Right, InstrumentConnectionStatus.ConfigMismatch);
            }
        }

        /// <summary>
        /// Power level is checked before type, and either one is enough.
        /// </summary>
        protected bool IsReconfigureRequired(EarSide side) => IsPowerLevelChangedForSide(side) || IsTypeChangedForSide(side);
        
        private bool IsPowerLevelChangedForSide(EarSide side)
        {
            // A missing product, device information or receiver data gives false.
            var receiverData = GetProductInformation(side)?.DeviceInformation?.ReceiverData;
            return receiverData?.IsPowerLevelChanged() ?? false;
        }
        private bool IsTypeChangedForSide(EarSide side)
        {
            // Null-safe like IsPowerLevelChangedForSide; a missing link in the chain gives false.
            var receiverData = GetProductInformation(side)?.DeviceInformation?.ReceiverData;
            return receiverData?.IsReceiverTypeChanged() ?? false;
        }
    }
}
