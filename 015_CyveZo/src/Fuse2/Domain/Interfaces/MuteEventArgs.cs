/*
 * Carries a mute state, as true or false, to handlers of the MuteChanged event declared by
 * IRemProgram.
 */
using System;

namespace CyveZo.Fuse2.Domain.Interfaces
{
    public class MuteEventArgs : EventArgs
    {
        /// <summary>
        /// Only the constructor sets this value, so handlers can read it but cannot change it.
        /// </summary>
        public bool IsMuted { get; private set; }
        public MuteEventArgs(bool isMuted)
        {
            IsMuted = isMuted;
        }
    }
}
