/*
 * Abstract base for strategies that test a connection on a given side; its constructors only check
 * that a device was supplied.
 */
using System;
using System.Security.Permissions;

namespace CyveZo.Ratatosk.Communication
{
    public abstract class ConnectionStrategy : CommunicationStrategy
    {
        /// <summary>
        /// LinkDemand requires each immediate caller to hold unmanaged-code permission.
        /// </summary>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public abstract bool CheckConnection(Side side);

        /// <summary>
        /// Forwards a null platform, so omitting the platform is allowed; the device is still
        /// checked.
        /// </summary>
        protected ConnectionStrategy(CommunicationDevice device) : this(device, null) { }
        protected ConnectionStrategy(CommunicationDevice device, Platform platform)
        {
            if (device == null)
            {
                throw new ArgumentNullException("device");
            }
        }
    }
}
