using System;
using System.ComponentModel;
using System.Windows.Input;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain.Interfaces;

namespace CyveZo.Talrelio
{
    /// <summary>
    /// view model command for UCL
    /// </summary>
    public class UseUCLViewModel : CommandViewModel
    {
        private ISession _Session;

        /// <summary>
        /// A command view model for UCL
        /// </summary>
        ///<param name="name">ObjectName</param>
        /// <param name="command">command</param>
        /// <param name="session">ISession</param>
        public UseUCLViewModel(ObjectName name, ICommand command, ISession session)
            : base(name, command)
        {
            // The session is required because the selection state mirrors ISession.UseUCL for the
            // life of this object.
            if (session == null)
            {
                throw new ArgumentNullException("You must provide a valid Session instance to use this class.");
            }
            _Session = session;
            // The handler stays subscribed and keeps this view model reachable from the session;
            // nothing shown unsubscribes it.
            _Session.PropertyChanged += Session_PropertyChanged;
            IsSelected = _Session.UseUCL; // set the initial state
        }

        private void Session_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The property name is a string literal and must match the session property exactly.
            if (e.PropertyName == "UseUCL")
            {
                if (IsSelected != _Session.UseUCL)
                {
                    IsSelected = _Session.UseUCL;  // force setting 
                }
            }
        }
    }
}
