using System;

namespace CyveZo.XPlatform.Ble.Contracts.Events
{
    /// <summary>
    /// Carries both the new and the previous MTU.
    /// </summary>
    public class MtuSizeChangedEventArgs : EventArgs
    {
        /// <summary>
        /// The new MTU size of the device
        /// </summary>
        public int MtuSize { get; }

        /// <summary>
        /// The old MTU size of the device
        /// </summary>
        public int OldMtuSize { get; }

        /// <summary>
        /// The new size comes first in the argument order. Do not swap the two.
        /// </summary>
        public MtuSizeChangedEventArgs(int mtuSize, int oldMtuSize)
        {
            MtuSize = mtuSize;
            OldMtuSize = oldMtuSize;
        }

        public override string ToString()
        {
            return $"MtuSize: {MtuSize} (was {OldMtuSize})";
        }
    }
}
