using System;
using System.ComponentModel;
using System.Windows.Input;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain.Interfaces;

namespace CyveZo.Talrelio
{
    /// <summary>
    /// view model command for bone cocnduction
    /// </summary>
    public class UseBCViewModel : CommandViewModel
    {
        private ISession _Session;

        /// <summary>
        /// A command view model for bone conduction
        /// </summary>
        ///<param name="name">ObjectName</param>
        /// <param name="command">command</param>
        /// <param name="session">ISession</param>
        public UseBCViewModel(ObjectName name, ICommand command, ISession session) : base(name, command)
        {
            // The session is required because the selection state mirrors
            // ISession.UseBoneConduction for the life of this object.
            if (session == null)
            {
                throw new ArgumentNullException("You must provide a valid Session instance to use this class.");
            }
            _Session = session;
            // The handler stays subscribed and keeps this view model reachable from the session;
            // nothing shown unsubscribes it.
            _Session.PropertyChanged += Session_PropertyChanged;
            IsSelected = _Session.UseBoneConduction; // set the initial state
        }

        private void Session_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The property name is compared as a literal string, so renaming UseBoneConduction on
            // the session silently stops the sync.
            if (e.PropertyName == "UseBoneConduction")
            {
                // Setting only on a real change avoids redundant IsSelected updates.
                if (IsSelected != _Session.UseBoneConduction)
                {
                    IsSelected = _Session.UseBoneConduction;  // force setting 
                }
            }
        }
    }
}
