using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using CyveZo.Ratatosk.Communication.Properties;
using CyveZo.Ratatosk.Core;

namespace CyveZo.Ratatosk.Communication
{
    /// <summary>
    /// Provides abstract implementation of <see cref="CommunicationDevice"/> for I2C protocol.
    /// </summary>
    public abstract class I2CCommunicationDevice : CommunicationDevice
    {
        /// <summary>
        /// Defines a System.Object that is used to suspend access to underlying communication device.
        /// This object shall be used in the command classes.
        /// </summary>
        private readonly object batchCmdLock = new object();

        protected I2CCommunicationDevice() : base()
        {
            // Every instance advertises only I2C, so callers that filter devices by supported
            // protocol see exactly the protocol this class implements.
            SupportedProtocols = Protocols.I2C;
        }

        /// <summary>
        /// When overridden in derived class gets <see cref="CyveZo.Ratatosk.Communication.Protocols"/> .
        /// </summary>
        /// <value>The current protocol.</value>
        public override Protocols CurrentProtocol => Protocols.I2C;

        /// <summary>
        /// Creates I2C send command on the specified side.
        /// </summary>
        /// <param name="side">The fitting side to create send command for.</param>
        /// <param name="address">The I2C address to send to.</param>
        /// <param name="array">The byte array to send from.</param>
        /// <param name="offset">Byte offset in <paramref name="array"/>.</param>
        /// <param name="count">Number of bytes to send.</param>
        /// <returns>A new instance of <see cref="I2CSendCommand"/>.</returns>
        public virtual I2CSendCommand CreateSendCommand(Side side, byte address, byte[] array, int offset, int count)
        {
            // The command only captures the arguments; nothing is sent until it runs, usually as
            // part of an I2CCommunicationDeviceBatch.
            return new I2CSendCommand(side, this, address, array, offset, count);
        }

        /// <summary>
        /// Creates I2C receive command.
        /// </summary>
        /// <param name="side">The fitting side to create receive command for.</param>
        /// <param name="address">The I2C address to received from.</param>
        /// <param name="array">The byte array to received to..</param>
        /// <param name="offset">Byte offset in <paramref name="array"/>.</param>
        /// <param name="count">Number of bytes to receive.</param>
        /// <returns>A new instance of <see cref="I2CReceiveCommand"/>.</returns>
        public virtual I2CReceiveCommand CreateReceiveCommand(Side side, byte address, byte[] array, int offset, int count)
        {
            return new I2CReceiveCommand(side, this, address, array, offset, count);
        }

        /// <summary>
        /// Creates I2C set speed command.
        /// </summary>
        /// <param name="side">The fitting side to create set speed command for</param>
        /// <param name="speed">The I2C speed to set to</param>
        /// <returns>A new instance of <see cref="SetI2CSpeedCommand"/>.</returns>
        public virtual SetI2CSpeedCommand CreateSetSpeedCommand(Side side, I2CSpeed speed)
        {
            return new SetI2CSpeedCommand(side, this, speed);
        }

        /// <summary>
        /// Same arguments as the plain receive command plus a timeout that the retry command uses
        /// while it keeps trying.
        /// </summary>
        public virtual I2CReceiveCommandWithRetry CreateReceiveCommandWithRetry(Side side, byte address, byte[] array, int offset, int count, int timeout)
        {
            return new I2CReceiveCommandWithRetry(side, this, address, array, offset, count, timeout);
        }

        /// <summary>
        /// <para>Set the communication speed of the fitting side selected.</para>
        /// <para>This do not affect the communication speed neither on the central side or on on the other possible fitting side.</para>
        /// </summary>
        /// <param name="side">The fitting side to set communication side to. Must not be <see cref="Side.None"/> (will be ignored).</param>
        /// <param name="speed">The I2C speed to use in the communication.</param>
        /// <exception cref="System.ArgumentOutOfRangeException">Thrown in case <paramref name="speed"/> is outside valid range.</exception>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public void SetI2CSpeed(Side side, I2CSpeed speed)
        {
            // No checks are done here; range and Side handling are left entirely to the derived
            // SetI2CSpeedCore.
            SetI2CSpeedCore(side, speed);
        }

        /// <summary>
        /// Receive data from device using I2C protocol.
        /// </summary>
        /// <param name="side">Fitting side to send to.</param>
        /// <param name="address">Device address to receive from.</param>
        /// <param name="array">Byte array to receive from.</param>
        /// <exception cref="System.ArgumentNullException"><paramref name="array"/> cannot be null.</exception>
        /// <exception cref="System.ArgumentOutOfRangeException">Thrown in case number of bytes is outside valid range.</exception>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public void Receive(Side side, byte address, [Out][In]byte[] array)
        {
            // Checked here because the overload below reads array.Length, which would fail with a
            // NullReferenceException instead.
            if (array == null)
            {
                throw new ArgumentNullException(nameof(array));
            }
            Receive(side, address, array, 0, array.Length);
        }

        /// <summary>
        /// Receive data from device using I2C protocol.
        /// </summary>
        /// <param name="side">Fitting side to send to.</param>
        /// <param name="address">Device address to receive from.</param>
        /// <param name="array">Byte array to receive from.</param>
        /// <param name="offset">Byte offset in <paramref name="array"/>.</param>
        /// <param name="count">Number of bytes to receive.</param>
        /// <exception cref="System.ArgumentNullException"><paramref name="array"/> cannot be null.</exception>
        /// <exception cref="System.ArgumentOutOfRangeException">Thrown in case <paramref name="offset"/> or <paramref name="count"/> is outside valid range.</exception>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public void Receive(Side side, byte address, [Out][In]byte[] array, int offset, int count)
        {
            Validator.ValidateArray(array, offset, count);

            // At least one byte must be read and no more than the device limit, so a zero-length
            // range is rejected even if ValidateArray accepts it.
            if (count < 1 || count > MaxReceiveBytes)
            {
                // The message is filled in with the limit, so the caller sees how many bytes this
                // device allows.
                throw new ArgumentOutOfRangeException(nameof(array), array,
                    string.Format(CultureInfo.CurrentCulture, Resources.InvalidByteCount, MaxReceiveBytes));
            }
            ReceiveCore(side, address, array, offset, count);
        }

        /// <summary>
        /// Convenience method for sending data to device using I2C protocol.
        /// </summary>
        /// <param name="side">Fitting side to send to.</param>
        /// <param name="address">Device address to send to.</param>
        /// <param name="array">Byte array to send from.</param>
        /// <exception cref="System.ArgumentNullException"><paramref name="array"/> cannot be null.</exception>
        /// <exception cref="System.ArgumentOutOfRangeException">Thrown in case number of bytes is outside valid range.</exception>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public void Send(Side side, byte address, params byte[] array)
        {
            // Checked here because array.Length is read below.
            if (array == null)
            {
                throw new ArgumentNullException(nameof(array));
            }
            Send(side, address, array, 0, array.Length);
        }

        /// <summary>
        /// Send data to device using I2C protocol.
        /// </summary>
        /// <param name="side">Fitting side to send to.</param>
        /// <param name="address">Device address to send to.</param>
        /// <param name="array">Byte array to send from.</param>
        /// <param name="offset">Byte offset in <paramref name="array"/>.</param>
        /// <param name="count">Number of bytes to send.</param>
        /// <exception cref="System.ArgumentNullException"><paramref name="array"/> cannot be null.</exception>
        /// <exception cref="System.ArgumentOutOfRangeException">Thrown in case <paramref name="offset"/> or <paramref name="count"/> is outside valid range.</exception>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public void Send(Side side, byte address, byte[] array, int offset, int count)
        {
            Validator.ValidateArray(array, offset, count);

            // Same rule as Receive, but bounded by MaxSendBytes, which can differ from
            // MaxReceiveBytes.
            if (count < 1 || count > MaxSendBytes)
            {
                throw new ArgumentOutOfRangeException(nameof(array), array,
                    string.Format(CultureInfo.CurrentCulture, Resources.InvalidByteCount, MaxSendBytes));
            }
            SendCore(side, address, array, offset, count);
        }

        /// <summary>
        /// Called only after the offset, count and byte limit have been checked, so implementations
        /// may assume a valid range.
        /// </summary>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        protected abstract void ReceiveCore(Side side, byte address, [Out][In]byte[] array, int offset, int count);

        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        protected abstract void SendCore(Side side, byte address, byte[] array, int offset, int count);

        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        protected abstract void SetI2CSpeedCore(Side side, I2CSpeed speed);

        /// <summary>
        /// A channel is opened just for this call and disposed at once, even when
        /// ConnectOtherAddress throws.
        /// </summary>
        [SuppressMessage("Design", "CA1062")]
        [CLSCompliant(false)]
        public void ConnectOtherAddress(Side side, FittingNetworkAddress otherAddress)
        {
            using (Channel channel = Channel.CreateChannel(this, side))
            {
                channel.ConnectOtherAddress(otherAddress);
            }
        }

        /// <summary>
        /// Each poll opens and disposes its own channel, so repeated polling pays the channel setup
        /// cost every time.
        /// </summary>
        public bool PollNetworkStatus(Side side)
        {
            using (Channel channel = Channel.CreateChannel(this, side))
            {
                return channel.PollNetworkStatus();
            }
        }

        /// <summary>
        /// <inheritdoc/>
        /// </summary>
        public override FittingNodeDiscoverer CreateDiscoverer()
        {
            return new I2CCommunicationDeviceDiscoverer(this);
        }

        /// <summary>
        /// Executes the commands in the specified batch.
        /// Used internally by the <see cref="I2CCommunicationDeviceBatch"/>.
        /// </summary>
        /// <param name="batch">The <see cref="I2CCommunicationDeviceBatch"/> to execute.</param>
        protected internal virtual void Execute(I2CCommunicationDeviceBatch batch)
        {
            // Holding one lock for the whole batch keeps commands from concurrent batches on this
            // device from interleaving on the bus.
            lock (batchCmdLock)
            {
                batch.DefaultExecution();
            }
        }

    }

}
