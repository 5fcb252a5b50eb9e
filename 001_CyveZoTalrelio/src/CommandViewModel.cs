using System;
using System.ComponentModel;
using System.Windows.Input;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DomainSupport;

namespace CyveZo.Talrelio
{
    /// <summary>
    /// One entry of Talrelio's menus: its text and command, and for a preference's entries the preference and
    /// the value it sets; the menu view model that built it is called back once the command ran.
    /// </summary>
    public class CommandViewModel : INotifyPropertyChanged, IDisposable
    {
        private bool _IsSelected;

        public CommandViewModel(ObjectName name, ICommand command)
            : this(name, command, null, null)
        {
        }

        /// <summary>
        /// An entry whose command takes a parameter (the page a navigation entry goes to).
        /// </summary>
        public CommandViewModel(ObjectName name, ICommand command, object commandParameter)
            : this(name, command, null, null)
        {
            CommandParameter = commandParameter;
        }

        public CommandViewModel(ObjectName name, ICommand command, Preference preference, PreferenceValue preferenceValue)
        {
            Name = name;
            Command = command;
            Preference = preference;
            PreferenceValue = preferenceValue;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public ObjectName Name { get; private set; }

        public ICommand Command { get; private set; }

        public Preference Preference { get; private set; }

        public PreferenceValue PreferenceValue { get; private set; }

        public object CommandParameter { get; private set; }

        public Action CommandCallback { get; set; }

        public bool IsCheckable { get; set; }

        public bool IsSelected
        {
            get { return _IsSelected; }
            set
            {
                _IsSelected = value;
                OnPropertyChanged(new PropertyChangedEventArgs("IsSelected"));
            }
        }

        protected void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, e);
            }
        }

        public void Dispose()
        {
            CommandCallback = null;
            PropertyChanged = null;
        }
    }
}
