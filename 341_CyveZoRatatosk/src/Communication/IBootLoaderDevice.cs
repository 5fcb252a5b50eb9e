namespace CyveZo.Ratatosk.Communication
{
    /// <summary>
    /// This interface defines a subset of common bootloader commands communicated from the host device.
    /// The firmware in the peripheral must support this subset of commands. The list is subset is not
    /// exhaustive but only meant for the core PC software and tools. Some uses like factory tools may 
    /// implement extended commands.
    /// </summary>
    public interface IBootloaderDevice
    {
        /// <summary>
        /// Gets the queue count.
        /// </summary>
        /// <value>
        /// The queue count.
        /// </value>
        int QueueCount { get; }

        /// <summary>
        /// Closes this instance.
        /// </summary>
        void Close();

        /// <summary>
        /// Resets this instance.
        /// </summary>
        void Reset();

        /// <summary>
        /// Determines whether firmware update is done.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if the communication driver monitors active completion status; otherwise, <c>false</c>.
        /// </returns>
        bool IsFirmwareUpdateDone();

        /// <summary>
        /// Initiates the write image sequence.
        /// </summary>
        /// <param name="address">The write address.</param>
        /// <param name="updateStream">The bytes to write to memory.</param>
        void InitializeWriteImage(int address, byte[] updateStream);
    }
}
