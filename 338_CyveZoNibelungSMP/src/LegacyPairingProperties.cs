/*
 * Read-only holder for the settings a pairing run takes: an optional passcode, the local address,
 * the Irk bytes and a wait handle, all set once by the constructor.
 */
using System.Threading;
using Nibelung.Domain;

namespace CyveZo.Nibelung.SMP
{
    internal class LegacyPairingProperties
    {
        /// <summary>
        /// True exactly when Passcode is non-null; an empty string still counts as a passcode.
        /// </summary>
        public bool UsingPasscode
        {
            get
            {
                return this.Passcode != null;
            }
        }
        public string Passcode
        {
            get;
        }
        public Address LocalAddress
        {
            get;
        }
        public byte[] Irk
        {
            get;
        }
        public AutoResetEvent AfterRequestBeforeConfirmEvent
        {
            get;
        }

        /// <summary>
        /// Stores each argument as given, with no null or length checks.
        /// </summary>
        public LegacyPairingProperties(string passcode, Address localAddress, byte[] irk, AutoResetEvent afterRequestBeforeConfirmEvent)
        {
            Passcode = passcode;
            LocalAddress = localAddress;
            Irk = irk;
            AfterRequestBeforeConfirmEvent = afterRequestBeforeConfirmEvent;
        }
    }
}
