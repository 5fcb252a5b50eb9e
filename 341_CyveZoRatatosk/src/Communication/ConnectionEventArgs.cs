using System;

namespace CyveZo.Ratatosk.Communication
{
    /// <summary>
    /// EventArgs for ConnectionEvents, used to describe if the device contains any side constallations
    /// 
    /// This one is queried when special options have been set up, that map an any_L or any_R even to the specific side the HI is connected to.
    /// </summary>
    [Serializable]
    public class ConnectionEventArgs : EventArgs
    {
        /// <summary>
        /// The side the instrument is connected on, which may be mapped from an any_L or any_R
        /// event.
        /// </summary>
        public Side Side { get; }


        /// <summary>
        /// True for a connection and false for a disconnection.
        /// </summary>
        public bool Connected { get; }

        public ConnectionEventArgs(Side side, bool connected)
        {
            Side = side;
            Connected = connected;
        }
    }
}
