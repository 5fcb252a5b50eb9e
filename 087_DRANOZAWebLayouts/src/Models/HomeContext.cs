namespace DRANOZA.Web.Layouts.Models
{
    using System;
    using System.Threading.Tasks;
    using DRANOZA.Patients.Interfaces;

    public class HomeContext
    {
        public Func<Task> LoadPatient { get; internal set; }

        public IPatient Patient { get; set; }

        public IPatientSession Session { get; set; }

        public bool IsConnected { get; set; }

        /// <summary>
        /// Defaults to on; the main navigation's links follow the current path only while it is on.
        /// </summary>
        public bool NavigationItemPathSyncEnabled { get; set; } = true;

        public event Func<bool, Task> PatientDataChanged;

        internal event Action<bool> BusyChanged;

        public void NotifyPatientDataChanged(bool sessionLoaded)
        {
            // Handlers return tasks but they are not awaited, so their failures and completion are
            // not observed here.
            this.PatientDataChanged?.Invoke(sessionLoaded);
        }

        public void NotifyBusyChanged(bool isBusy)
        {
            this.BusyChanged?.Invoke(isBusy);
        }
    }
}
