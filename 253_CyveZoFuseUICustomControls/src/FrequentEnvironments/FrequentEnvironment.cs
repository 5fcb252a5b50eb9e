using System.ComponentModel;
using CyveZo.Fuse.DomainSupport;

namespace CyveZo.Fuse.UI.CustomControls.FrequentEnvironments
{
    /// <summary>
    /// One row of the frequent-environments control (used by FrequentEnvironmentsViewModel):
    /// the program's environment choice and whether the row can be changed.
    /// </summary>
    public class FrequentEnvironment : INotifyPropertyChanged
    {
        private bool _IsEnabled = true;

        public FrequentEnvironment(PreferenceEnum environmentPreference, int programIndex)
        {
            EnvironmentPreference = environmentPreference;
            ProgramIndex = programIndex;
        }

        public PreferenceEnum EnvironmentPreference { get; private set; }

        public int ProgramIndex { get; private set; }

        public bool IsEnabled
        {
            get { return _IsEnabled; }
            set
            {
                _IsEnabled = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("IsEnabled"));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
