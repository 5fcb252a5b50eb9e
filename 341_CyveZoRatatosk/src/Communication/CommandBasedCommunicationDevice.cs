/*
 * Adds a command layer on top of CommunicationDevice. Callers pass byte commands through Send or
 * Receive, which check that the arguments are present and that their lengths fit per-side limits,
 * then hand the same arrays to the subclass's SendCore or ReceiveCore. The limits come from
 * MaxSendCommandLength and MaxReceiveCommandLength, which subclasses override, and every core call
 * is preceded by these checks. Subclasses also supply node discovery, the node lists and channel
 * connection. Discovery started through the base class uses a
 * WirelessCommunicationDeviceDiscoverer built around this device.
 */
namespace CyveZo.Ratatosk.Communication
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Security.Permissions;

#pragma warning disable 1591
    /// <summary>
    /// Interface for Ratatosk generation of communication devices
    /// - involves Protocols, DPP and NPI1 layers.
    /// </summary>
    public abstract class CommandBasedCommunicationDevice : CommunicationDevice
    {
        /// <summary>
        /// Called by Receive only after both arrays are non-null, command holds 1 to
        /// MaxSendCommandLength bytes and answer holds at most MaxReceiveCommandLength bytes.
        /// </summary>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        protected abstract void ReceiveCore(Side side, [Out] byte[] command, [In] byte[] answer);

        /// <summary>
        /// Called by Send after the same checks as ReceiveCore, except that answer may arrive as
        /// null.
        /// </summary>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        protected abstract void SendCore(Side side, [Out] byte[] command, [In] byte[] answer);

        #region Methods
        public abstract void ConnectChannels(FittingNetworkNode right, FittingNetworkNode left);
        #endregion Methods

        public abstract List<FittingNetworkNode> FittingNetworkNodes { get; }

        public abstract byte[] GetExtendedInfo(IProductIdentifier node, int pageNumber);
        public abstract List<FittingNetworkNode> GetDiscoveredFittingNetworkNodes();

        public abstract void DiscoverStart(DiscoverStartOptions discoverStartOptions);

        public abstract void DiscoverStop();

        /// <summary>
        /// The Detect overloads without explicit protocols pass SupportedProtocols on as the
        /// detection protocols, so Ble is what they use unless a subclass constructor changes it
        /// afterwards.
        /// </summary>
        protected CommandBasedCommunicationDevice()
        {
            this.SupportedProtocols = Protocols.Ble;
        }

        /// <summary>
        /// Receive a response from the communication device.
        /// This operation is a solicitation - the communication device SHALL respond with data available at the time it is received.
        /// </summary>
        /// <param name="side">HearingInstrument side</param>
        /// <param name="command">The command sent.</param>
        /// <param name="answer">The answer returned from firmware.</param>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public void Receive(Side side, [Out] byte[] command, [In] byte[] answer)
        {
            if (command == null)
            {
                throw new ArgumentNullException("command");
            }
            else if (answer == null)
            {
                throw new ArgumentNullException("answer");
            }
            else if (command.Length < 1 || command.Length > this.MaxSendCommandLength(side))
            {
                // An empty command is rejected as well as an oversized one; with a limit of 20,
                // lengths 1 to 20 pass and lengths 0 or 21 throw.
                throw new ArgumentOutOfRangeException("command", command, string.Format(CultureInfo.CurrentCulture, Properties.Resources.InvalidByteCount, this.MaxSendCommandLength(side)));
            }
            else if (answer.Length > this.MaxReceiveCommandLength(side))
            {
                // A zero-length answer passes; only an answer longer than MaxReceiveCommandLength
                // is rejected.
                throw new ArgumentOutOfRangeException("command", command, string.Format(CultureInfo.CurrentCulture, Properties.Resources.InvalidByteCount, this.MaxReceiveCommandLength(side)));
            }

            this.ReceiveCore(side, command, answer);
        }

        /// <summary>
        /// Send either a command with no response or a command where the response will be ignored.
        /// </summary>
        /// <param name="side">HearingInstrument side.</param>
        /// <param name="command">The command.</param>
        /// <param name="answer">The answer.</param>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public void Send(Side side, [Out] byte[] command, [In] byte[] answer)
        {
            // Unlike Receive, answer may be null here, so a command can be sent without any buffer
            // for a reply.
            if (command == null)
            {
                throw new ArgumentNullException("command");
            }
            else if (command.Length < 1 || command.Length > this.MaxSendCommandLength(side))
            {
                throw new ArgumentOutOfRangeException("command", command, string.Format(CultureInfo.CurrentCulture, Properties.Resources.InvalidByteCount, this.MaxSendCommandLength(side)));
            }
            else if (answer != null && answer.Length > this.MaxReceiveCommandLength(side))
            {
                // The answer length is checked only when an answer buffer is given.
                throw new ArgumentOutOfRangeException("command", command, string.Format(CultureInfo.CurrentCulture, Properties.Resources.InvalidByteCount, this.MaxReceiveCommandLength(side)));
            }

            this.SendCore(side, command, answer);
        }

        /// <summary>
        /// With the base limit of 0, every non-empty command fails the range check in Send and
        /// Receive, so a subclass must override this for either call to reach its core method.
        /// </summary>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public virtual int MaxSendCommandLength(Side side)
        {
            return 0;
        }

        /// <summary>
        /// With the base value of 0, Receive accepts only an empty answer array, and Send accepts
        /// only a null or empty one.
        /// </summary>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public virtual int MaxReceiveCommandLength(Side side)
        {
            return 0;
        }

        /// <summary>
        /// CommunicationDevice calls this when no discoverer exists yet and hooks its discovery
        /// events onto the returned object; a null result makes setup throw.
        /// </summary>
        public override FittingNodeDiscoverer CreateDiscoverer()
        {
            return new WirelessCommunicationDeviceDiscoverer(this);
        }
    }
}
