using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Threading;
using DispatcherPriority = System.Windows.Threading.DispatcherPriority;
using global::Prism.Common;
using global::Prism.Regions;
using global::Prism.Services.Dialogs;
using DRANOZA.Fitting.Preferences;
using ModuleApiProxyLib;
using CyveZo.Fuse2.Hosts.Interfaces;
using CyveZo.Fuse2.EllaTor.Support;
using CyveZo.Fuse2.RemoteFineTuning;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.Dialogs;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.Theme;
using CyveZo.Fuse3.Theme.WPF.Controls;
using SharedLib.Models;
using Unity;
using Unity.Resolution;
using CyveZo.XPlatform.Logging.Interfaces;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.DeviceAccessLayer;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse3.Dispatch.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Theme.WPF;

namespace CyveZo.Fuse2.EllaTor.States;

public class NoahState : SystemState
{
    private const string ERROR = "8352";

    private const string CONNECTION_TO_NOAH_FAILED = "6464";

    private const string NOT_FOUND = "9437";

    private readonly ModuleLoader _ModuleLoader;
    private readonly IConfigMan _ConfigMan;
    private readonly IUnityContainer _Container;
    private readonly IFittingAPIHostHandler _HostHandler;
    private readonly ICyveZoDialogService _CyveZoDialogService;
    private readonly IStringServiceManager _StringServiceManager;

    public NoahState(ISystemContext context,
                     ICyveZoLogger logger,
                     ModuleLoader moduleLoader,
                     IConfigMan configMan,
                     IFittingAPIHostHandler hostHandler,
                     IUnityContainer container,
                     ICyveZoDialogService cyvezoDialogService,
                     IStringServiceManager stringServiceManager) : base(context, logger)
    {
        _ModuleLoader = moduleLoader;
        _ConfigMan = configMan;
        _HostHandler = hostHandler;
        _Container = container;
        _CyveZoDialogService = cyvezoDialogService;
        _StringServiceManager = stringServiceManager;
    }

    protected override SortedSet<Transition> BuildTransitions()
    {
        var transitionNo = 0;

        // The transition numbers fix the order, so the conditional transition is numbered ahead of
        // the Always fallback.
        return new SortedSet<Transition>()
        {
            new(transitionNo++)
                        {
                            AsyncCondition = IsNoahConnectionFailed,
                            State = GetNoahConnectionFailedState(),
                            TrailLog = "Register types and services"
                        },
            new(transitionNo++) { Condition = Transition.Always, State = typeof(ShellInitializationState), TrailLog = "Register types and services" }
        };
    }

    private Type GetNoahConnectionFailedState()
    {
        return typeof(LaunchPadNoPatientState);
    }

    private async Task<bool> IsNoahConnectionFailed()
    {
        if (Context.Parameters["StartFromLaunchPad"].GetValueAs<bool>())
        {
            var isNoahAvailable = await _HostHandler.IsHostAvailable();
            if (!isNoahAvailable)
            {
                if (_HostHandler.Host is INoahHost host)
                {
                    var moduleApiExceptionType = host.GetLastModuleApiExceptionType();
                    if (moduleApiExceptionType != null)
                    {
                        switch (moduleApiExceptionType.Value)
                        {
                            case NoahExceptionType.PatientNotFound:
                                // Setting HostExitWithoutPatient and dropping LaunchedFromNoah
                                // turns a missing patient into a launch-pad return instead of a
                                // shutdown.
                                Context.Parameters.Add("HostExitWithoutPatient", true);
                                Context.Parameters.Remove("LaunchedFromNoah");
                                break;
                            case NoahExceptionType.ProfileDataDeleted:
                                await ShowErrorDialog(NOT_FOUND);
                                break;
                            default:
                                await ShowErrorDialog(CONNECTION_TO_NOAH_FAILED);
                                break;
                        }
                    }
                    else
                    {
                        var connectRes = host.GetLastModuleApiConnectRes();

                        // A null result or Ok means no connect error was recorded, so no shutdown
                        // is requested here.
                        if (connectRes is not null and not ConnectRes.Ok)
                            await HandleError();
                    }
                }
                else
                {
                    Context.Parameters.Add("HostExitWithoutPatient", true);
                    Context.Parameters.Remove("LaunchedFromNoah");
                }

                // Both the patient-not-found path and the non-Noah-host path removed
                // LaunchedFromNoah. Those cases therefore skip this shutdown and fall through to
                // LaunchPadNoPatientState.
                if (Context.Parameters["LaunchedFromNoah"].GetValueAs<bool>())
                {
                    Logger.Log("Could not connect to Noah. Shutting down", Category.Info);
                    await Context.RequestShutDown(false, true)
                                 .ConfigureAwait(continueOnCapturedContext: false);
                }
            }

            // True selects the first transition, which goes to the no-patient state, even when a
            // shutdown was already requested above.
            return !isNoahAvailable;
        }

        // When not started from the launch pad, any flag left over from an earlier pass is cleared
        // so StandAloneState does not divert to the no-patient state.
        Context.Parameters.Remove("HostExitWithoutPatient");

        return false;
    }

    protected override async Task HandleStateActivation()
    {
        await base.HandleStateActivation()
                  .ConfigureAwait(continueOnCapturedContext: false);

        _ConfigMan.InitializeNoahModuleId();
        _ModuleLoader.Load("Noah");
        var noahHost = _Container.Resolve<INoahHost>();

        // A Windows Forms RichTextBox performs the RTF conversion in both directions. Each call
        // creates and disposes its own control.
        noahHost.PlainTextToRtfAction = data =>
        {
            using var richTextBox = new RichTextBox();
            richTextBox.Text = data;

            return
                richTextBox.Rtf;
        };
        noahHost.RtfToPlainTextAction = data =>
        {
            using var richTextBox = new RichTextBox();
            richTextBox.Rtf = data;

            return
                richTextBox.Text;
        };

        // The host must be set before the transition runs, because IsNoahConnectionFailed inspects
        // _HostHandler.Host for INoahHost.
        _HostHandler.Host = noahHost;

        // The flag is added before the transition so the failure check can decide whether to shut
        // down.
        Context.Parameters.Add("LaunchedFromNoah", true);

        await PerformCurrentActiveTransition()
            .ConfigureAwait(continueOnCapturedContext: false);
    }

    private async Task ShowErrorDialog(string message)
    {
        // Window and dialog work has to run on the UI thread. Send priority places it ahead of
        // other queued dispatcher work. The returned task completes only after the dialog closes
        // and the shutdown is requested.
        await await System.Windows.Application.Current.Dispatcher.InvokeAsync(new Func<Task>(async () =>
                             {
                                 if (System.Windows.Application.Current.MainWindow is FlatWindow flatWindow)
                                 {
                                     flatWindow.BringToFront();

                                     if (flatWindow.DataContext is CyveZo.Fuse2.UICommon.IBaseViewModel flatWindowViewModel)
                                         flatWindowViewModel.IsLoading = flatWindowViewModel.IsLoadingAsync = false;
                                 }


                                 var messageViewParams = new MessageViewParameter
                                 {
                                     Message = _StringServiceManager.GetString(message),
                                     Thumbnail = ProgressStates.None,
                                     PositiveLabel = _StringServiceManager.GetString("2197")
                                 };

                                 var dialogParams = new DialogParameters();
                                 dialogParams.Add("Title", _StringServiceManager.GetString(ERROR));
                                 dialogParams.Add("MessageViewParameter", messageViewParams);

                                 // When no dialog service is available, the dialog is skipped and
                                 // the shutdown still happens.
                                 await (_CyveZoDialogService?.ShowDialogAsync("MessageView", dialogParams) ?? Task.CompletedTask);

                                 await HandleError();
                             }), DispatcherPriority.Send);
    }

    private Task HandleError()
    {
        return Context.RequestShutDown(false, true);
    }
}

public class StandAloneState : SystemState
{
    private readonly ModuleLoader _ModuleLoader;
    private readonly IFittingAPIHostHandler _HostHandler;

    public StandAloneState(ISystemContext context,
                           ICyveZoLogger logger,
                           ModuleLoader moduleLoader,
                           IFittingAPIHostHandler hostHandler) : base(context, logger)
    {
        _ModuleLoader = moduleLoader;
        _HostHandler = hostHandler;
    }

    protected override SortedSet<Transition> BuildTransitions()
    {
        var transitionNo = 0;

        // The no-patient check is numbered first; the Always transition to shell initialization is
        // the fallback.
        return new SortedSet<Transition>()
        {
            new(transitionNo++)
                        {
                            Condition = StandAloneExitWithoutPatient,
                            State = typeof(LaunchPadNoPatientState),
                            TrailLog = "Show skeleton"
                        },
            new(transitionNo++) { Condition = Transition.Always, State = typeof(ShellInitializationState), TrailLog = "Show skeleton" }
        };
    }

    protected override async Task HandleStateActivation()
    {
        await base.HandleStateActivation()
                  .ConfigureAwait(continueOnCapturedContext: true);

        _ModuleLoader.Load("StandAlone");

        // LaunchedFromStandAlone is present only after a patient payload was processed, so
        // re-entry continues the transition. First entry launches the separate standalone process
        // instead.
        if (Context.Parameters.Has("LaunchedFromStandAlone")) await PerformCurrentActiveTransition().ConfigureAwait(false);
        else
            await StartStandAloneProcess();
    }

    protected override async Task OnExternalActionPerformed(ParameterCollection parameters)
    {
        await base.OnExternalActionPerformed(parameters);

        // Null parameters or a missing entry give null or empty, which is handled the same as no
        // patient selected.
        var standAlonePatientInfo = parameters?["StandAlonePatientInfo"].GetValueOrDefault<string>(string.Empty);

        if (string.IsNullOrWhiteSpace(standAlonePatientInfo))
        {
            await PerformCurrentActiveTransition().ConfigureAwait(false);
        }
        else
        {
            // A selected patient overrides an earlier no-patient exit, so the next transition goes
            // on to shell initialization.
            Context.Parameters.Remove("HostExitWithoutPatient");
            await ProceedWithSelectedPatient(standAlonePatientInfo);
        }
    }

    private bool StandAloneExitWithoutPatient()
    {
        return Context.Parameters["HostExitWithoutPatient"].GetValueAs<bool>();
    }

    private Task ProceedWithSelectedPatient(string selectedPatientParam)
    {
        // The payload is a comma-separated list in the order PatientID, Guid, SessionID, then an
        // optional tick and an optional "launchpad" marker. Blank entries are dropped before
        // indexing, so "12,,abc,7" reads as "12,abc,7".
        var parameters = selectedPatientParam?.Split(',')?.Where(x => !string.IsNullOrWhiteSpace(x));

        if (parameters?.Any() == true)
        {
            // long.Parse throws if the first entry is not an integer.
            Context.Parameters.Add("PatientID", long.Parse(parameters.ElementAt(index: 0)));
            Context.Parameters.Add("Guid", parameters.ElementAt(index: 1));
            Context.Parameters.Add("SessionID", parameters.ElementAt(index: 2));
            Context.Parameters.Add("IsTransparentLaunch", true);
            Context.Parameters.Add("LaunchedFromStandAlone", true);
            // The whole list is searched for "launchpad", so the marker counts at any position.
            Context.Parameters.Add("StartFromLaunchPad", parameters.Contains("launchpad"));
            // A fourth entry is kept as the session tick unless it is the "launchpad" marker. For
            // example, "12,abc,7,launchpad" stores no tick, while "12,abc,7,998,launchpad" stores
            // "998".
            if (parameters.Count() > 3 && parameters.ElementAt(index: 3) != "launchpad") Context.Parameters.Add("StandAloneSessionTick", parameters.ElementAt(index: 3));
        }


        return PerformCurrentActiveTransition();
    }

    private Task StartStandAloneProcess()
    {
        // The standalone executable sits next to this assembly and is named after the current
        // process plus "SA". For a process named "Fuse", that gives "FuseSA.exe".
        var standAloneProcessName = $"{Process.GetCurrentProcess().ProcessName}SA";
        var standAlonePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), $"{standAloneProcessName}.exe");

        if (File.Exists(standAlonePath))
        {
            Process.Start(new ProcessStartInfo
            {
                Arguments = $"noSplash -web",
                FileName = standAlonePath,
                UseShellExecute = true
            });

            return Task.CompletedTask;
        }

        // If the standalone executable is missing, there is nothing to hand over to, so the
        // application shuts down.
        Logger.Log("Standalone not found. Shutting down", Category.Info);

        return Context.RequestShutDown(false, true);
    }
}

public class ShellInitializationState : SystemState
{
    private IRegionManager _RegionManager;
    private IPreferenceService _PreferenceService;
    private ModuleLoader _ModuleLoader;

    private const string SmartLauncherModule = nameof(SmartLauncherModule);
    private const string ContainsLegacy = nameof(ContainsLegacy);
    private const string SelectInstrumentView = nameof(SelectInstrumentView);
    private const string InstrumentsMainContent = nameof(InstrumentsMainContent);
    private const string TimeLineView = nameof(TimeLineView);
    private const string MainWebShell = nameof(MainWebShell);

    public ShellInitializationState(ISystemContext context,
                                    ICyveZoLogger logger,
                                    ModuleLoader moduleLoader,
                                    IRegionManager regionManager, IPreferenceService preferenceService) : base(context, logger)
    {
        _ModuleLoader = moduleLoader;
        _RegionManager = regionManager;
        _PreferenceService = preferenceService;

        // These actions are only registered here. They run in the PatientStart phase of the
        // background service, not during this state's activation.
        JALLERIXBackgroundService.RegisterAction(LoadModuleOfPreferredFirstPage, nameof(LoadModuleOfPreferredFirstPage), Phase.PatientStart);
        JALLERIXBackgroundService.RegisterAction(LoadStartupModules, nameof(LoadStartupModules), Phase.PatientStart);
    }

    protected override SortedSet<Transition> BuildTransitions()
    {
        return new SortedSet<Transition>
        {
            new(1)
                        {
                            Condition = Transition.Always,
                            State = typeof(InitializationState),
                            TrailLog = "Register types and services"
                        }
        };
    }

    protected override async Task HandleStateActivation()
    {
        await base.HandleStateActivation().ConfigureAwait(false);

        await PerformCurrentActiveTransition().ConfigureAwait(false);
    }

    private Task LoadStartupModules()
    {
        // Module loading runs on a thread-pool thread so it stays off the caller's thread.
        return Task.Run(() =>
               {
                   _ModuleLoader.Load("Accessories");
                   _ModuleLoader.Load("Connection");
                   _ModuleLoader.Load("WebUpdate");
               });
    }

    private Task LoadModuleOfPreferredFirstPage()
    {
        return Task.Run(() =>
               {
                   string preferredFirstPage = _PreferenceService.GetValue<string>("StartScrn_NewFitting");

                   // Only the exact value "Start" selects the Patient module. Any other value,
                   // including null, loads Fitting.
                   if (preferredFirstPage == "Start")
                       _ModuleLoader.Load("Patient");
                   else
                       _ModuleLoader.Load("Fitting");
               });
    }
}
