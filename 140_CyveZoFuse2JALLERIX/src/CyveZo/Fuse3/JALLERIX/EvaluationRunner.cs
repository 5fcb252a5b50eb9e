/*
 * Tracks a trial period and ends the application once it is over. Register resolves the evaluation
 * service and loads the saved model from a JSON file in the common application data folder.
 * InitializeModules resolves the dialog service. Start then either schedules the expiry dialog or
 * starts a background loop that saves launch counts and usage time. Register must run before
 * UpdateWindowTitle or Start, because both read the fields it sets. Dispose cancels the loop.
 */
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;
using Prism.Ioc;
using Prism.Services.Dialogs;
using Prism.Unity;
using CyveZo.Fuse2.Config;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.Dialogs;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Evaluation.Interfaces;
using CyveZo.Fuse3.Evaluation.Interfaces.Models;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Theme;
using CyveZo.XPlatform.Common;
using Unity;
using Application = System.Windows.Application;

namespace CyveZo.Fuse3.JALLERIX;

public sealed class EvaluationRunner : IDisposable
{
    #region Fields

    /// <summary>
    /// Started in the constructor, so usage time includes the time spent before Start is called.
    /// </summary>
    private readonly Stopwatch _UsageStopwatch;
    private readonly string _Version;
    private readonly string _EvaluationFilePath;
    private IUnityContainer _Containter;
    private IConfigMan _ConfigMan;
    private IEvaluationService _EvaluationService;
    private IEvaluationItemModel _EvaluationItemModel;
    private ICyveZoDialogService _CyveZoDialogService;
    private CancellationTokenSource _CancellationTokenSource;

    #endregion

    public EvaluationRunner()
    {
        _UsageStopwatch = new Stopwatch();
        _UsageStopwatch.Start();
        // The entry assembly's file version, which Register passes to LoadEvaluationModel.
        _Version = FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location)?.FileVersion;
        _EvaluationFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "JALLERIXTrial.json");
    }

    public void UpdateWindowTitle(Window shell)
    {
        if (shell is ICyveZoWindow window)
        {
            // Builds the title as the full display name, then " | ", then a localized string.
            var app = new ObjectName(-1L, _ConfigMan.GetApplicationPreference("DisplayNameFull"));
            var strTitle = _ConfigMan.StrServiceManager.GetString("10756");
            window.WindowTitle = new ObjectName(-1L, app.StringValue + " | " + strTitle.StringValue);
        }
    }

    public async Task Register(IContainerRegistry containerRegistry)
    {
        _Containter = containerRegistry.GetContainer();
        _ConfigMan = ConfigMan.Instance;

        // Registration has to come first, or the Resolve on the next lines could not find the
        // evaluation service.
        Evaluation.Evaluation.PerformRegistration((t1, t2) => containerRegistry.Register(t1, t2));

        _EvaluationService = _Containter.Resolve<IEvaluationService>();
        _EvaluationItemModel = await _EvaluationService.LoadEvaluationModel(_EvaluationFilePath, null, null, _ConfigMan.GetApplicationPreference("DisplayName"), _Version);
    }

    public void InitializeModules()
    {
        _CyveZoDialogService = _Containter.Resolve<ICyveZoDialogService>();
    }

    public bool Start()
    {
        // Returns true when the trial has run for more than 120 days, so the caller can react at
        // once. The dialog is only queued on the dispatcher, so Start returns without waiting for
        // it.
        var expired = _EvaluationItemModel.CheckIfExpiredByTimeSpan(TimeSpan.FromDays(120));
        if (expired)
        {
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Send, new Action(() =>
            {
                ShowEvaluationOverDialog().Await();
            }));
        }
        else
        {
            StartEvaluationThread();
        }

        return expired;
    }

    public void Dispose()
    {
        // Setting the field to null lets a second Dispose call skip these steps. The loop reads
        // the token once a second, so it stops within about a second.
        if (_CancellationTokenSource != null)
        {
            _CancellationTokenSource.Cancel();
            _CancellationTokenSource.Dispose();
            _CancellationTokenSource = null;
        }
    }

    private void StartEvaluationThread()
    {
        Task.Run(async () =>
        {
            _CancellationTokenSource = new CancellationTokenSource();
            await EvaluationThread(_CancellationTokenSource.Token);
        });
    }

    private async Task EvaluationThread(CancellationToken token)
    {
        // Counts one launch per Start and saves it before the timed loop begins.
        _EvaluationItemModel.UpdateLaunchCount(1);
        await _EvaluationService.SaveEvaluationModel(_EvaluationFilePath, null, null);
        while (!token.IsCancellationRequested)
        {
            // Saves about once a minute. For example, at 61 seconds elapsed it adds 61 seconds to
            // the model, restarts the stopwatch and writes the file.
            if (_UsageStopwatch.Elapsed > TimeSpan.FromMinutes(1))
            {
                _EvaluationItemModel.UpdateUseTime(_UsageStopwatch.Elapsed);
                _UsageStopwatch.Restart();
                await _EvaluationService.SaveEvaluationModel(_EvaluationFilePath, null, null);
            }

            await Task.Delay(1000);
        }
    }

    private async Task ShowEvaluationOverDialog()
    {
        IMessageViewParameter parms = new MessageViewParameter()
        {
            Message = _ConfigMan.StrServiceManager.GetString("10758"),
            Thumbnail = ProgressStates.Error,
            PositiveLabel = _ConfigMan.StrServiceManager.GetString("2874"),
        };

        IDialogParameters parameters = new DialogParameters
        {
            { "Title", _ConfigMan.StrServiceManager.GetString("10757") },
            { "MessageViewParameter", parms }
        };

        // Waits 10 seconds before showing the dialog. If the dialog service was never resolved, a
        // None result stands in, so the main window still closes.
        await Task.Delay(10000);
        await (_CyveZoDialogService?.ShowDialogAsync("MessageView", parameters, true)
               ?? Task.FromResult((IDialogResult)new DialogResult(ButtonResult.None)));
        Application.Current.MainWindow.Close();
    }
}
