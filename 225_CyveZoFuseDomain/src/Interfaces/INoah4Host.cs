using System;
using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.Domain.Interfaces
{
    public interface INoah4Host : INoahHost, IHost
    {
        /// <summary>
        /// A Func returning Boolean, so the host can ask the client and wait for a yes or no.
        /// </summary>
        Func<Boolean> AcceptDisconnectCallback { get; set; }

        Func<Boolean> CanSwitchPatientCallback { get; set; }

        /// <summary>
        /// Occurs when [patient changed].
        /// NOTE: The Controller will own all patient changes.
        /// </summary>
        event EventHandler PatientChanged;

        Boolean OpenHost(Boolean transparentMode);
    }
}
