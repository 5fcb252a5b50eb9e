/*
 * Starts the main fitting process for a chosen patient. If the invoker reports that it cannot
 * start one, the patient data goes to the running process through a named shared-memory block
 * instead, and PatientSelectionAction fires. Every call stores its LaunchInfo in CurrentLaunchInfo
 * and then runs OldDatabaseActionForLegacyScenarios. LaunchJallerixAfterLegacyReturn later reuses
 * that stored info to start the process again in non-legacy launch-pad mode, dated from the
 * patient's latest session. Both actions are assigned from outside and stay null until a caller
 * sets them.
 */
using DRANOZA.Patients.StandAlone;
using DRANOZA.Web.Interfaces;
using Prism.Ioc;
using CyveZo.Fuse3.Domain.Interfaces;
using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Unity;

namespace CyveZo.Fuse3.StandAlone.Helper;

public class WebJALLERIXProcessInvoker : IWebJALLERIXProcessInvoker
{

    IProcessInvoker _ProcessInvoker;
    IContainerProvider _Container;
    public LaunchInfo CurrentLaunchInfo { get; private set; }

    public Action PatientSelectionAction { get; set; }

    public Action OldDatabaseActionForLegacyScenarios{ get; set; }

    public WebJALLERIXProcessInvoker(IProcessInvoker processInvoker, IContainerProvider container)
    {
        _ProcessInvoker = processInvoker;
        _Container = container;
    }

    public async Task StartJALLERIXProcess(LaunchInfo launchInfo)
    {
        // Stored before either branch so that LaunchJallerixAfterLegacyReturn and the old-database
        // action can read the same patient later.
        CurrentLaunchInfo = launchInfo;

        if (_ProcessInvoker.CanStartProcess())
        {
            await _ProcessInvoker.StartProcess(new FittingProcessInfo
            {
                PatientGuid = launchInfo.PatientGuid,
                PatientId = launchInfo.PatientId,
                SessionId = launchInfo.SessionId,
                IsLegacy = launchInfo.IsLegacy,
                SelectedSessionDate = launchInfo.SelectedSessionDate,
                StartInLaunchPad = launchInfo.IsLaunchPad
            });
        }
        else
        {
            await SendNewPatientDataToExistingMainProcess(launchInfo);
        }

        // Runs after both the start and the shared-memory branch, once the awaited step has
        // finished.
        OldDatabaseActionForLegacyScenarios?.Invoke();
    }

    public async Task LaunchJallerixAfterLegacyReturn()
    {
        // Does nothing until StartJALLERIXProcess has stored launch info.
        if(CurrentLaunchInfo != null)
        {
            var patientManager = _Container.Resolve<IPatientManager>();
            var session = await patientManager!.GetLatestSession($"{CurrentLaunchInfo.PatientId}");
            // Takes the newest fitting item's CreateDate, falls back to the session's CreateDate
            // when the session has no items, and is null when no session is found.
            var date = session?.FittingItems.OrderByDescending(f => f.CreateDate).FirstOrDefault()?.CreateDate ?? (session?.CreateDate);
            
            await _ProcessInvoker.StartProcess(new FittingProcessInfo
            {
                PatientGuid = CurrentLaunchInfo.PatientGuid,
                PatientId = CurrentLaunchInfo.PatientId,
                IsLegacy = false,
                SelectedSessionDate = date,
                StartInLaunchPad = true
            });
        }
    }

    private async Task SendNewPatientDataToExistingMainProcess(LaunchInfo launchInfo)
    {
        // The name is shared across processes, so the running main process can open the same
        // 1024-byte block. The encoded text must fit in that view.
        var mmf = MemoryMappedFile.CreateOrOpen("standAloneMMF", 1024);
        var mmfStream = mmf.CreateViewStream(0, 1024);
        var processInfoBuilder = new StringBuilder();

        // Writes comma-separated text. For example, patient 12, guid g and session 5 with no date
        // and launch pad on give "12,g,5,,launchpad"; with a date, the ticks fill the empty field.
        processInfoBuilder.Append($"{launchInfo.PatientId},");
        processInfoBuilder.Append($"{launchInfo.PatientGuid},");
        processInfoBuilder.Append($"{launchInfo.SessionId},");

        if (launchInfo.SelectedSessionDate.HasValue)
        {
            processInfoBuilder.Append($"{launchInfo.SelectedSessionDate.Value.Ticks}");
        }
        if (launchInfo.IsLaunchPad)
        {
            processInfoBuilder.Append(",launchpad");
        }

        byte[] fieldBytes = Encoding.UTF8.GetBytes(processInfoBuilder.ToString());

        await mmfStream.WriteAsync(fieldBytes, 0, fieldBytes.Length);
        mmfStream.Seek(0, SeekOrigin.Begin);

        // Runs only after the bytes are written, so the receiver can read the block as soon as it
        // is notified.
        PatientSelectionAction?.Invoke();
    }
 }
