using System;

namespace CyveZo.Ratatosk.Communication.ServiceContracts
{
    /// <summary>
    /// Life of a service process: Running once a client reads its event stream, Stopped when that
    /// stream ends.
    /// </summary>
    public enum ServiceState
    {
        Running,
        Stopped
    }

    public sealed class ServiceStateChangedEventArgs : EventArgs
    {
        public ServiceStateChangedEventArgs(ServiceState state)
        {
            State = state;
        }

        public ServiceState State { get; }
    }
}
