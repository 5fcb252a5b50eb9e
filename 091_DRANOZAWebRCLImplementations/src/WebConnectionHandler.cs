/*
 * Drives device connection and express-fit sessions for the web side by resolving invokers from
 * the Prism container and keeping the resulting context in _CurrentContext. Connect and auto-fit
 * requests arrive as events or as direct calls, and each one begins a context; ContinueConnection
 * or AutoFit then fills a ParameterCollection with devices, products and side information before
 * the fitting proceeds. A termination event or Terminate clears the context, so the next
 * ContinueConnection begins a fresh connection. SetWebServiceProvider must be called before any
 * device session is initialized, because the session is read from that provider.
 */
using DRANOZA.Fitting.Core.Interfaces.Models;
using DRANOZA.Fitting.DeviceAccess;
using DRANOZA.Web.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using Prism.Events;
using Prism.Ioc;
using Prism.Services.Dialogs;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Dialogs;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.Theme;
using CyveZo.XPlatform.Common;
using Unity;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Reflection;

namespace DRANOZA.Web.RCLImplementations;

internal class WebConnectionHandler : IWebConnectionHandler
{
    /// <summary>
    /// These are keys for the low-curve-point warning dialog, looked up through
    /// IStringServiceManager.
    /// </summary>
    const string AutoFitLessHasThan3PointsWarning = "5200";
    const string Yes = "874";
    const string No = "875";
    const string AutoFitWarningTitle = "9257";

    private IContainerProvider _ContainerProvider;
    bool _IsTaInSession;
    private IFuseContext _CurrentContext;
    private IServiceProvider _ServiceProvider;

    public WebConnectionHandler(IContainerProvider containerProvider)
    {
        _ContainerProvider = containerProvider;

        IEventAggregator eventAggregator = containerProvider.Resolve<IEventAggregator>();
        // Because it subscribes in the constructor, this instance only reacts to events published
        // after it is first resolved.
        eventAggregator.GetEvent<RequestConnectionEvent>().Subscribe(OnConnectRequested);
        eventAggregator.GetEvent<RequestAutoFitEvent>().Subscribe(OnAutoFitRequested);
        eventAggregator.GetEvent<ConnectionTerminatedEvent>().Subscribe(ConnectionCompleted);
    }

    void ConnectionCompleted()
    {
        _CurrentContext = null;
    }

    /// <summary>
    /// Lets device access get information from the web service.
    /// </summary>
    public void SetWebServiceProvider(IServiceProvider serviceProvider)
    {
        _ServiceProvider = serviceProvider;
    }

    public async Task ContinueConnection(HearingDevice leftDevice, HearingDevice rightDevice)
    {
        // Reuses a context begun by an earlier connect request; otherwise it begins one and waits,
        // so that _CurrentContext is set before its Parameters are read.
        if (_CurrentContext == null)
        {
            await StartConnection();
        }

        await InitializeDeviceConnectionSession(leftDevice, rightDevice, _CurrentContext.Parameters);

        SetAutofitParameters(_CurrentContext.Parameters, leftDevice, rightDevice);

        // Runs last, after every parameter has been added, so the context sees the complete
        // collection.
        await _CurrentContext.RaiseActionPerformed(null);
    }

    public async Task Terminate()
    {
        if (_CurrentContext != null)
        {
            await _CurrentContext.RequestTermination();
            _CurrentContext = null;
        }
    }

    private async Task InitializeDeviceConnectionSession(HearingDevice leftDevice, HearingDevice rightDevice, ParameterCollection parameters)
    {
        IDeviceSession deviceSession = _ServiceProvider.GetService<IDeviceSession>();
        // Reflection reads the public DeviceCommunicator property of the concrete session type and
        // the non-public instance Node property of each device; a null device yields a null node.
        PropertyInfo prop = deviceSession.GetType().GetProperty("DeviceCommunicator");
        object deviceAccess = prop.GetValue(deviceSession);

        var leftNode = leftDevice?.GetType().GetProperty("Node", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(leftDevice);
        var rightNode = rightDevice?.GetType().GetProperty("Node", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(rightDevice);

        var peerclient = _ContainerProvider.Resolve<IFittingAPIConnectionHandler>();
        await peerclient.SetDeviceAccessValues(deviceAccess, leftNode, rightNode);

        // Side processing runs before AddFittingType, which reads the LeftProduct and RightProduct
        // entries that these calls add.
        ProcessSelectedDevicesForSide(parameters, EarSide.Left);
        ProcessSelectedDevicesForSide(parameters, EarSide.Right);
        AddFittingType(parameters);
    }
    private void AddFittingType(ParameterCollection parameters)
    {
        IProduct leftProduct = parameters["LeftProduct"]?.GetValueAs<IProduct>();
        IProduct rightProduct = parameters["RightProduct"]?.GetValueAs<IProduct>();

        if (leftProduct == null || rightProduct == null)
        {
            return;
        }

        // CROS is set only when both products support CROS/BiCROS and exactly one of them supports
        // CrosTx. For example, left TX true and right TX false gives CrosTxSide Left, while both
        // true adds nothing.
        if (leftProduct.IsCrosBiCrosSupported && rightProduct.IsCrosBiCrosSupported &&
            leftProduct.IsCrosTxSupported ^ rightProduct.IsCrosTxSupported)
        {
            EarSide crosTxSide = leftProduct.IsCrosTxSupported ? EarSide.Left : EarSide.Right;
            parameters.Add("FittingType", FittingTypes.CROS);
            parameters.Add("CrosTxSide", crosTxSide);
        }
    }

    private void ProcessSelectedDevicesForSide(ParameterCollection parameters, EarSide side)
    {
        var clientSession = _ContainerProvider.Resolve<IFittingAPIConnectionHandler>();

        // Only sides the client session does not report as connected get entries. Entries are
        // added only when both product and device information exist, and then the side's timestamp
        // is set.
        if (!clientSession.ConnectedSide.ContainsSide(side))
        {
            string initialReceiverDataKey = side == EarSide.Left ? "LeftInitialReceiverData" : "RightInitialReceiverData";
            string deviceInformationKey = side == EarSide.Left ? "LeftDeviceInformation" : "RightDeviceInformation";
            string productKey = side == EarSide.Left ? "LeftProduct" : "RightProduct";
            var hostHandler = _ContainerProvider.Resolve<IFittingAPIHostHandler>();
            IDeviceInformation deviceInformation = clientSession.GetDeviceInformation(side);
            IProduct product = clientSession.GetProductFromDeviceInformation(side);

            if (product != null && deviceInformation != null)
            {
                parameters.Add(productKey, product);
                parameters.Add(deviceInformationKey, deviceInformation);
                parameters.Add(initialReceiverDataKey, deviceInformation?.ReceiverData?.InitialReceiverData);
                hostHandler.SetHiTimeStamp(side);
            }
        }
    }

    public async Task StartConnection()
    {
        IConnectionInvoker connectionInvoker = _ContainerProvider.Resolve<IConnectionInvoker>();

        IFittingAPISessionPropertiesHandler api = _ContainerProvider.Resolve<IFittingAPISessionPropertiesHandler>();
        _IsTaInSession = api.IsTAInSession;

        // Live assistance is used when a TA is in session; the dynamic assignment converts the
        // returned context to IFuseContext at run time.
        dynamic context = _IsTaInSession ? (dynamic)await connectionInvoker.BeginLiveAssistanceConnection() :
            (dynamic)await connectionInvoker.BeginConnection();
        _CurrentContext = context;
    }

    void OnConnectRequested()
    {
        // The task is discarded, so the event handler returns without waiting for the connection
        // to begin.
        _ = StartConnection();
    }
    void OnAutoFitRequested(bool autoFitFromInsitu)
    {
        _ = StartAutoFit(autoFitFromInsitu);
    }

    private async Task StartAutoFit(bool autoFitFromInsitu)
    {
        IExpressFitInvoker expressFitInvoker = _ContainerProvider.Resolve<IExpressFitInvoker>();
        dynamic context = await expressFitInvoker.BeginExpressFit(autoFitFromInsitu);
        _CurrentContext = context;
    }

    private Task<IDialogResult> PromptAutoFitCurveCountWarning()
    {
        IStringServiceManager stringServiceManager = _ContainerProvider.Resolve<IStringServiceManager>();
        ICyveZoDialogService dialogService = _ContainerProvider.Resolve<ICyveZoDialogService>();

        IMessageViewParameter content = new MessageViewParameter
        {
            Message = stringServiceManager.GetString(AutoFitLessHasThan3PointsWarning),
            Thumbnail = ProgressStates.Information,
            PositiveLabel = stringServiceManager.GetString(Yes),
            NeutralLabel = stringServiceManager.GetString(No),
        };

        IDialogParameters parameters = new DialogParameters
        {
            { "Title", stringServiceManager.GetString(AutoFitWarningTitle) },
            { "MessageViewParameter", content }
        };

        // The dialog is shown on the UI dispatcher; Invoke hands back the task of the async
        // lambda, so the caller still awaits the user's answer.
        return Application.Current.Dispatcher.Invoke(async () =>
        {
            return await dialogService.ShowDialogAsync("MessageView", parameters);
        });
    }

    public async Task AutoFit(HearingDevice leftDevice, HearingDevice rightDevice)
    {
        var api = _ContainerProvider.Resolve<IFittingAPISessionPropertiesHandler>();

        // The dialog is shown only when the main curve points are not valid, and auto-fit stops
        // unless its result is ButtonResult.Yes.
        if (!api.HasValidMainCurvePoints() &&
            (await PromptAutoFitCurveCountWarning()).Result != ButtonResult.Yes)
        {
            return;
        }

        // A fresh collection is used here instead of a context's Parameters; it is passed to
        // BeginExpressFit once devices and sides are filled in.
        var parameters = new ParameterCollection();
        parameters.Add("IsAutoFitFromConnection", true);

        SetAutofitParameters(parameters, leftDevice, rightDevice);

        await InitializeDeviceConnectionSession(leftDevice, rightDevice, parameters);

        IExpressFitInvoker expressFitInvoker = _ContainerProvider.Resolve<IExpressFitInvoker>();
        dynamic context = await expressFitInvoker.BeginExpressFit(parameters);
        _CurrentContext = context;
    }
    private static void SetAutofitParameters(ParameterCollection parameters, HearingDevice leftDevice, HearingDevice rightDevice)
    {
        // Starts from EarSide.None and passes each device's non-null test to IncludeIf; the
        // resulting value is stored under DetectedSide.
        var autoFitSide = EarSide.None;

        autoFitSide.IncludeIf(() => leftDevice != null, EarSide.Left);
        autoFitSide.IncludeIf(() => rightDevice != null, EarSide.Right);

        parameters.Add("DetectedSide", autoFitSide);
    }

    public Task StartOfflineConnection(Action continueAction)
    {
        // Completes at once without calling continueAction.
        return Task.CompletedTask;
    }
}
