/*
 * Base view model for full-screen state machine steps. It builds a screen layout with a header,
 * primary and secondary footers, upper content for each side, and a list of interaction contents
 * that the subclass supplies. OnNavigatedTo stores the IFuseContext from the "Context" navigation
 * parameter. InitializeAsync later copies the left and right product, device information,
 * calibration and physical properties from that context into the two ProductInformation objects.
 * The side content provider, the per-side getters and the display content built for the other side
 * all read those same objects. The Continue and Back/Exit commands are disabled while IsBusy is
 * true, and they call the overridable OnContinue and OnExit hooks.
 */
using Prism.Regions;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Automation.StateMachine;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Presentation.Commands;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.Theme;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace CyveZo.Fuse2.StatemachinePresentation.ViewModels;

public abstract class StateMachineBaseViewModel : FullScreenViewModel, INavigationAware
{
    /// <summary>
    /// Footer item ids are the resource key names, so subclasses can find the Back and Continue
    /// items by id.
    /// </summary>
    protected const string Back = nameof(RuntimeStrings.Back);
    protected const string Continue = nameof(RuntimeStrings.Continue);
    private readonly IStateMachineScreenLayout _ScreenLayout;
    /// <summary>
    /// Backing field for IsBusy; every footer and header command observes the property, so changing
    /// it re-queries whether they can execute.
    /// </summary>
    private bool _IsBusy;

    protected abstract Task<IList<IInteractionContentPerSide>> CreateUserIteractionContentsCollection();

    protected abstract ObjectName GetHeaderTitle();

    /// <summary>
    /// Must be non-null before InitializeAsync runs, because InitializeParametersAsync reads
    /// Context.Parameters for both sides.
    /// </summary>
    public IFuseContext Context { get; protected set; }

    /// <summary>
    /// Used with a loaded product to decide IsConcernedSide; the base SetConcernedSide leaves it
    /// unchanged, so subclasses assign it there during initialization.
    /// </summary>
    public EarSide ConcernedSide { get; set; }

    /// <summary>
    /// When an override returns false, InitializeAsync skips the header, and the exit command is
    /// then reachable only through the secondary footer.
    /// </summary>
    public virtual bool IncludeHeader => true;

    protected ISideContentProvider SideContentProvider { get; private set; }

    public ProductInformation LeftProductInformation { get; private set; }

    public ProductInformation RightProductInformation { get; private set; }

    protected IStatemachinePresentationFactory PresentationFactory { get; }

    /// <summary>
    /// An extra property observed by the Continue command so that CanContinue is re-queried when it
    /// changes. It is read only when InitializeAsync builds the footer, so it must be set before
    /// that, for example in InitializeParametersAsync or SetConcernedSide.
    /// </summary>
    protected Expression<Func<bool>> MonitoredPropertyForContinue { get; set; }

    /// <summary>
    /// Same as the Continue monitor, but for the exit commands built for the header and the Back
    /// footer item; it must be set before InitializeAsync builds them.
    /// </summary>
    protected Expression<Func<bool>> MonitoredPropertyForBack { get; set; }

    public bool IsBusy
    {
        get { return _IsBusy; }
        set { SetProperty(ref _IsBusy, value); }
    }

    protected StateMachineBaseViewModel(IStringServiceManager stringService,
        ICyveZoDialogService cyvezoDialogService,
        IStateMachineScreenLayout screenLayout,
        ISideContentProvider sideContentProvider,
        IStatemachinePresentationFactory presentationFactory) : base(stringService,
        cyvezoDialogService,
        screenLayout)
    {
        _ScreenLayout = screenLayout;
        PresentationFactory = presentationFactory;
        SideContentProvider = sideContentProvider;
        // Each side's info is created once with its Side fixed; SetProductInformation later fills
        // its fields in place, so the provider and getters keep working with these instances.
        LeftProductInformation = new ProductInformation { Side = EarSide.Left };
        RightProductInformation = new ProductInformation { Side = EarSide.Right };
    }

    public override async Task InitializeAsync()
    {
        // The whole setup runs only while IsInitializedAsync is false.
        if (!IsInitializedAsync)
        {
            // The layout regions are prepared before base initialization and before any header,
            // footer or content is added to them.
            _ScreenLayout.PrepareUpperSideContent();
            _ScreenLayout.PrepareLowerContent();

            await base.InitializeAsync();
            // Parameters must be loaded before the side contents are initialized, because
            // InitializeUpperSideContentsAsync hands the filled ProductInformation objects to the
            // provider.
            await InitializeParametersAsync();
            SetConcernedSide();
            if (IncludeHeader)
            {
                _ScreenLayout.InitializeHeader(GetHeaderTitle(), GetExitCommand(), GetString(RuntimeStrings.Exit),
                    StateMachineAutomationIds.ExitHeaderAction);
            }

            _ScreenLayout.InitializePrimaryFooter(GetFooterItems());
            _ScreenLayout.InitializeSecondaryFooter(GeSecondaryItems());
            await InitializeUpperSideContentsAsync();
            // The upper content receives the provider only after both sides have finished
            // initializing.
            _ScreenLayout.InitializeUpperContent(SideContentProvider);
            // The subclass builds its interaction contents last, once the header, footers, product
            // info and side content already exist.
            _ScreenLayout.AddUserIteractionContentsCollection(await CreateUserIteractionContentsCollection());
        }
    }

    public virtual bool IsNavigationTarget(NavigationContext navigationContext)
    {
        return true;
    }

    public virtual void OnNavigatedFrom(NavigationContext navigationContext)
    {
    }

    public virtual void OnNavigatedTo(NavigationContext navigationContext)
    {
        CyveZoLogger.Instance.Log($"Workflow:: Navigated to screen of {GetType().Name}", Category.Information);
        // If the parameter collection is missing, or the value is not an IFuseContext, Context
        // becomes null.
        Context = navigationContext?.Parameters?["Context"] as IFuseContext;
    }

    private ICommand GetContinueCommand()
    {
        // Each call creates a new command; observing IsBusy makes CanContinue re-evaluate whenever
        // IsBusy changes.
        var command = new AnalyticsDelegateCommand(() => OnContinue().Await(), CanContinue,
            StateMachineAutomationIds.ExitFooterAction).ObservesProperty(() => IsBusy);
        if (MonitoredPropertyForContinue != null)
        {
            command.ObservesProperty(MonitoredPropertyForContinue);
        }

        return command;
    }

    private ICommand GetExitCommand()
    {
        // Called once for the header and once for the Back footer item, so each gets its own
        // command instance sharing CanExit and OnExit.
        var command = new AnalyticsDelegateCommand(() => OnExit().Await(), CanExit,
            StateMachineAutomationIds.ContinueAction).ObservesProperty(() => IsBusy);
        if (MonitoredPropertyForBack != null)
        {
            command.ObservesProperty(MonitoredPropertyForBack);
        }

        return command;
    }

    private IBindableContentControlViewModel<ILayoutViewModel> CreateDisplayContentForGoodSide(EarSide side)
    {
        // Builds an important-information layout titled with the side's instrument name and a Good
        // progress thumbnail, then wraps it in a bindable content control.
        var displayContentLayoutContainer = PresentationFactory.CreateLayoutViewModel(LayoutTypes.ImportantInformation);
        displayContentLayoutContainer.Title.Text = GetString(side == EarSide.Right ? RuntimeStrings.RightInstrument : RuntimeStrings.LeftInstrument);
        displayContentLayoutContainer.Thumbnail.Content = ProgressStates.Good;
        var displayContent = PresentationFactory
            .CreateBindableContentControlViewModel<ILayoutViewModel>(displayContentLayoutContainer);
        return displayContent;
    }

    private NoInstrumentConnectedViewModel CreateDisplayContentForNoInstrumentConnectedSide(EarSide side)
    {
        var displayContentForNoInstrumentConnectedSide = new NoInstrumentConnectedViewModel(StringService);
        displayContentForNoInstrumentConnectedSide.Initialize();
        // The bimodal flag comes from the opposite side's product: for side Left it checks the
        // right product, and vice versa. A missing info or product gives false.
        displayContentForNoInstrumentConnectedSide.IsUIDedicatedBimodal = (side == EarSide.Left ? RightProductInformation?.Product?.IsBimodalDedicatedProduct() : LeftProductInformation?.Product?.IsBimodalDedicatedProduct()) ?? false;
        displayContentForNoInstrumentConnectedSide.EarSide = side;
        return displayContentForNoInstrumentConnectedSide;
    }

    protected virtual IList<IBindableUIElementViewModel> GetFooterItems()
    {
        return [
            PresentationFactory.CreateFooterItem(GetContinueCommand(), GetString(RuntimeStrings.Continue)
            , id: Continue,automationId: StateMachineAutomationIds.ContinueAction, footerButtonType: FooterButtonType.Primary)
        ];
    }

    protected virtual IList<IBindableUIElementViewModel> GeSecondaryItems()
    {
        // The Back item uses the exit command, so Back and the header Exit both run OnExit.
        return [
            PresentationFactory.CreateFooterItem(GetExitCommand(), GetString(RuntimeStrings.Back),
            id: Back,automationId:StateMachineAutomationIds.ExitFooterAction, footerButtonType: FooterButtonType.Primary)
        ];
    }

    protected virtual Task InitializeUpperSideContentsAsync()
    {
        // Starts left and right initialization together; the returned task completes when both
        // finish and faults if either fails.
        var tasks = new List<Task>
        {
            SideContentProvider.InitializeAsync(EarSide.Left, GetString(RuntimeStrings.LeftInstrument),
                LeftProductInformation),
            SideContentProvider.InitializeAsync(EarSide.Right, GetString(RuntimeStrings.RightInstrument),
                RightProductInformation)
        };

        return Task.WhenAll(tasks);
    }

    protected virtual Task OnContinue()
    {
        return Task.CompletedTask;
    }

    protected virtual bool CanContinue()
    {
        // Overrides replace the IsBusy check unless they call the base method.
        return !IsBusy;
    }

    protected virtual bool CanExit()
    {
        return !IsBusy;
    }

    protected virtual Task OnExit()
    {
        return Task.CompletedTask;
    }

    protected ProductInformation GetProductInformation(EarSide side)
    {
        // Returns null for any side other than Left or Right, such as None; the three getters
        // below use the same mapping.
        ProductInformation productInformation = null;
        if (side == EarSide.Right)
        {
            productInformation = RightProductInformation;
        }
        else if (side == EarSide.Left)
        {
            productInformation = LeftProductInformation;
        }

        return productInformation;
    }
    
    protected IDeviceInformation GetDeviceInformation(EarSide side)
    {
        IDeviceInformation deviceInformation = null;
        if (side == EarSide.Right)
        {
            deviceInformation = RightProductInformation?.DeviceInformation;
        }
        else if (side == EarSide.Left)
        {
            deviceInformation = LeftProductInformation?.DeviceInformation;
        }

        return deviceInformation;
    }

    protected Product GetProduct(EarSide side)
    {
        Product product = null;
        if (side == EarSide.Right)
        {
            product = RightProductInformation?.Product;
        }
        else if (side == EarSide.Left)
        {
            product = LeftProductInformation?.Product;
        }

        return product;
    }

    protected IDeviceCalibration GetCalibration(EarSide side)
    {
        // This calibration may be the product's current calibration when the context supplied
        // none.
        IDeviceCalibration calibration = null;
        if (side == EarSide.Right)
        {
            calibration = RightProductInformation?.DeviceCalibration;
        }
        else if (side == EarSide.Left)
        {
            calibration = LeftProductInformation?.DeviceCalibration;
        }

        return calibration;
    }

    protected virtual Task<object> GetDisplayContentForOtherSide(EarSide side)
    {
        object displayContent = null;        
        // Chooses a Good-state layout when a product is loaded for the side, otherwise the
        // no-instrument view; the result is wrapped in a completed task so that overrides can be
        // asynchronous.
        if (HasProduct(side))
        {
            displayContent = CreateDisplayContentForGoodSide(side);
        }
        else
        {
            displayContent = CreateDisplayContentForNoInstrumentConnectedSide(side);
        }

        return Task.FromResult(displayContent);
    }

    protected string GetGroupName(EarSide side)
    {
        // For a subclass named ExampleViewModel and side Left, this gives "ExampleViewModel:Left",
        // so group names differ per screen type and side.
        return $"{GetType().Name}:{side}";
    }


    protected bool HasProduct(EarSide side)
    {
        return GetProduct(side) != null;
    }

    protected async Task PostOnMainThread(Action action, DispatcherPriority? priority = DispatcherPriority.Normal)
    {
        // Queues the action on the application dispatcher and completes once it has run; priority
        // must be non-null because its Value is read.
        await Application.Current.Dispatcher.BeginInvoke(action, priority.Value);
    }

    protected async Task PostOnMainThread(Func<Task> func, DispatcherPriority? priority = DispatcherPriority.Normal)
    {
        // The outer await finishes when the dispatcher runs the delegate; the inner await then
        // waits for the task that func returns.
        await await Application.Current.Dispatcher.InvokeAsync(() => func?.Invoke() ?? Task.CompletedTask, priority.Value);
    }

    protected virtual Task InitializeParametersAsync()
    {
        // Fills the right info, then the left, synchronously, and returns an already completed
        // task.
        var initializeTask = Task.CompletedTask;
        SetProductInformation(RightProductInformation);
        SetProductInformation(LeftProductInformation);
        return initializeTask;
    }

    protected virtual void SetConcernedSide()
    {

    }

    private void SetProductInformation(ProductInformation productInformation)
    {
        if (productInformation != null)
        {
            // Side Left selects the Left keys; any other side, including Right, selects the Right
            // keys.
            var productKey = productInformation.Side == EarSide.Left ? "LeftProduct" : "RightProduct";
            var deviceInformationKey = productInformation.Side == EarSide.Left
                ? "LeftDeviceInformation"
                : "RightDeviceInformation";
            var deviceCaliborationKey = productInformation.Side == EarSide.Left
                ? "LeftDeviceCalibration"
                : "RightDeviceCalibration";
            var physicalPropertiesKey = productInformation.Side == EarSide.Left
                ? "LeftPhysicalProperties"
                : "RightPhysicalProperties";

            productInformation.Product = Context.Parameters[productKey].GetValueAs<Product>();
            productInformation.DeviceInformation = Context.Parameters[deviceInformationKey].GetValueAs<IDeviceInformation>();
            // When the context holds no calibration, falls back to the product's current
            // calibration, or to null when there is no product.
            productInformation.DeviceCalibration = Context.Parameters[deviceCaliborationKey].GetValueAs<IDeviceCalibration>() ?? productInformation.Product?.CurrentDeviceCalibration;
            productInformation.PhysicalProperties = Context.Parameters[physicalPropertiesKey].GetValueAs<PhysicalProperties>();
        }
    }

    protected virtual bool IsConcernedSide(EarSide side)
    {
        // True only when ConcernedSide contains the side and a product is loaded for it.
        return ConcernedSide.ContainsSide(side) && GetProduct(side) != null;
    }

    protected virtual string GetConcernedSideParameter()
    {
        return null;
    }

    protected override void Dispose(bool disposing)
    {
        // The provider is disposed after the base, whatever the disposing flag is.
        base.Dispose(disposing);
        this.SideContentProvider.Dispose();
    }

    /// <summary>
    /// Resource ids passed to GetString; the Back and Continue constants above take their names
    /// from here.
    /// </summary>
    private static class RuntimeStrings
    {
        public const string RightInstrument = "3760";
        public const string LeftInstrument = "3761";
        public const string Continue = "4135";
        public const string Back = "7617";
        public const string Exit = "2937";
    }
}
