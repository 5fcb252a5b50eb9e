namespace CyveZo.Ratatosk.Communication.Strategies.HiCommandingService
{
    using System;
    using System.Collections.Generic;

    using CyveZo.Ratatosk;

    /// <summary>
    /// defines an abstract strategic solution for the Hi Commanding Service.
    /// </summary>
    public abstract class HiCommandingServiceStrategy : CommunicationStrategy
    {
        /// <summary>
        /// Executes the circuit command.
        /// </summary>
        /// <param name="hiCommandingServiceOperation">The dsp HID operation.</param>
        /// <param name="side">The side.</param>
        /// <param name="timeout">The timeout.</param>
        /// <returns>Data returned from the device.</returns>
        public abstract IReadOnlyList<byte> ExecuteCommand(HiCommandingServiceOperation hiCommandingServiceOperation, Side side, TimeSpan timeout);

        /// <summary>
        /// Writes the specified dsp HID operation.
        /// </summary>
        /// <param name="hiCommandingServiceOperation">The dsp HID operation.</param>
        /// <param name="side">The side.</param>
        /// <param name="timeout">The timeout.</param>
        public abstract void Write(HiCommandingServiceOperation hiCommandingServiceOperation, Side side, TimeSpan timeout);

        /// <summary>
        /// Gets the maximum receive size.
        /// </summary>
        /// <param name="side">The side.</param>
        /// <returns>
        /// The size of the report which can be received at an interrupt in.
        /// </returns>
        public abstract int GetMaxReceiveSize(Side side);

        /// <summary>
        /// Gets the maximum send size.
        /// </summary>
        /// <param name="side">The side.</param>
        /// <returns>
        /// The size of the report which can be send with the SetReport method.
        /// </returns>
        public abstract int GetMaxSendSize(Side side);

        /// <summary>
        /// Initializes a new instance of the <see cref="HiCommandingServiceStrategy"/> class.
        /// </summary>
        /// <param name="device"> the device </param>
        /// <param name="platform"> the platform</param>
        protected HiCommandingServiceStrategy(CommunicationDevice device, IPlatform platform)
        {
            // Device and Platform are inherited members. Derived strategies receive them only
            // through this constructor, and ExecuteCommand, Write and the size queries are called
            // against this pair, so both must be passed through.
            Device = device;
            this.Platform = platform;
        }
    }
}
