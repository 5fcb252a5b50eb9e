/*
 * Links the stand-alone window to the patient hosts and the process invoker. It forwards
 * legacy-save and main-software start requests, and passes the window's patient-selection callback
 * to the invoker. The constructor makes LoadPatientInfoInOldHost the invoker's
 * OldDatabaseActionForLegacyScenarios, so each process start ends by launching the old host with
 * the invoker's CurrentLaunchInfo.
 */
using DRANOZA.Patients.StandAlone;
using DRANOZA.Web.Interfaces;
using Prism.Regions;
using CyveZo.Fuse2.Controls.Support;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse2.UICommon.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.StandAlone.Helper;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace CyveZo.Fuse3.StandAlone.ViewModels
{
    public class StandAloneMainWindowViewModel : BaseViewModel
    {
        private readonly PatientsHost _PatientsHost;
        private readonly PatientsHostService _PatientsHostService;
        private readonly WebJALLERIXProcessInvoker _WebJALLERIXProcessInvoker;

        public ObservableCollection<NavigationItem> NavigationItems { get; set; }
        public IDictionary<String, Boolean> RegionsLoaded { get; }

        public Action<string> RegionLoaded { get; }
        public Action RegionLoadedCompleted { get; }

        public StandAloneMainWindowViewModel(IStringServiceManager stringServiceManager, IRegionManager regionManager, ICyveZoDialogService dialogService, PatientsHost patientHost, PatientsHostService patientsHostService, IWebJALLERIXProcessInvoker webJALLERIXProcessInvoker) :
            base(stringServiceManager, dialogService)
        {
            _PatientsHost = patientHost;
            _PatientsHostService = patientsHostService!;
            // The injected invoker must be the concrete WebJALLERIXProcessInvoker; any other type
            // makes this null and the next line throws.
            _WebJALLERIXProcessInvoker = webJALLERIXProcessInvoker as WebJALLERIXProcessInvoker;
            _WebJALLERIXProcessInvoker.OldDatabaseActionForLegacyScenarios = LoadPatientInfoInOldHost;
            NavigationItems = new ObservableCollection<NavigationItem>();
        }

        /// <summary>
        /// StartJALLERIXProcess sets CurrentLaunchInfo before invoking this, so it is not null when
        /// called from there. The null argument and the two flags are passed as fixed values.
        /// </summary>
        private void LoadPatientInfoInOldHost()
        {
            // Opens the chosen patient in the old patient host after every launch, as this action
            // is invoked at the end of StartJALLERIXProcess.
            _PatientsHostService.Launch(
                _WebJALLERIXProcessInvoker.CurrentLaunchInfo.PatientId,
                _WebJALLERIXProcessInvoker.CurrentLaunchInfo.PatientGuid,
                null,
                _WebJALLERIXProcessInvoker.CurrentLaunchInfo.SelectedSessionDate,
                false,
                true).Await();
        }

        private static class RuntimeString
        {
            public const string All = "3002";
            public const string Recent = "9522";
            public const string Manage = "9523";
            public const string Import = "9285";
            public const string Export = "8882";
            public const string ImportPatients = "8858";
            public const string ExportPatients = "8859";
            public const string ImportFailed = "9284";
            public const string Please_Wait = "9957";
            public const string Loading = "9274";
        }

        /// <summary>
        /// Completes without starting anything if the invoker has no stored launch info yet.
        /// </summary>
        public Task StartMainFittingSoftware()
        {
            return _WebJALLERIXProcessInvoker.LaunchJallerixAfterLegacyReturn();
        }

        public Task SaveLegacyData()
        {
            return _PatientsHost.SaveLegayData();
        }

        /// <summary>
        /// Stored on the invoker, which runs it after writing patient data to the shared block for
        /// an already running main process.
        /// </summary>
        public void SetPatientSelectionMessageAction(Action action)
        {
            _WebJALLERIXProcessInvoker.PatientSelectionAction = action;
        }
    }
}
