using System;
using System.ComponentModel;
using System.Windows.Input;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain.Interfaces;

namespace CyveZo.Talrelio
{
    /// <summary>
    /// view model command for gain clamping
    /// </summary>
    public class UseGainClampingViewModel : CommandViewModel
    {
        private ISession _Session;

        /// <summary>
        /// A command view model for gain clamping
        /// </summary>
        ///<param name="name">ObjectName</param>
        /// <param name="command">command</param>
        /// <param name="session">ISession</param>
        public UseGainClampingViewModel(ObjectName name, ICommand command, ISession session) : base(name, command)
        {
            // The session is required because the selection state mirrors ISession.UseGainClamping
            // for the life of this object.
            if (session == null)
            {
                throw new ArgumentNullException("You must provide a valid Session instance to use this class.");
            }
            _Session = session;
            // The handler stays subscribed and keeps this view model reachable from the session;
            // nothing shown unsubscribes it.
            _Session.PropertyChanged += Session_PropertyChanged;
            IsSelected = _Session.UseGainClamping; // set the initial state
        }

        private void Session_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The property name is compared as a literal string, so renaming UseGainClamping on
            // the session silently stops the sync.
            if (e.PropertyName == "UseGainClamping")
            {
                // Setting only on a real change avoids redundant IsSelected updates.
                if (IsSelected != _Session.UseGainClamping)
                {
                    IsSelected = _Session.UseGainClamping;  // force setting 
                }
            }
        }
    }
}
