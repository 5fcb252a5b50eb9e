/*
 * Records a new and a previous MTU size. The constructor takes the new size first, so (247, 23)
 * prints "MtuSize: 247 (was 23)".
 */
using System;

namespace CyveZo.XPlatform.RemoteCommunication.Contracts.Ble.Events
{
    public class MtuSizeChangedEventArgs : EventArgs
    {
        public int MtuSize { get; }

        public int OldMtuSize { get; }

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
