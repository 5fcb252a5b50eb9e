/*
 * Reports the new and previous MTU size and which side started the change; it is either built
 * directly or translated from the communication library's event of the same name.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Nibelung.CPD.Device
{
    [ExcludeFromCodeCoverage]
    public sealed class MtuSizeChangedEventArgs : EventArgs
    {
        public int MtuSize { get; }
        public int OldMtuSize { get; }
        public MtuSizeChangeOrigin Origin { get; }

        public MtuSizeChangedEventArgs(int mtuSize, int oldMtuSize, MtuSizeChangeOrigin origin)
        {
            MtuSize = mtuSize;
            OldMtuSize = oldMtuSize;
            Origin = origin;
        }

        /// <summary>
        /// Maps the library's origin onto this assembly's enum: Master stays Master, and every
        /// other value becomes Slave.
        /// </summary>
        internal MtuSizeChangedEventArgs(CyveZo.Nibelung.Communication.Base.ATT.MtuSizeChangedEventArgs nibelungEventData)
        {
            if (nibelungEventData == null)
            {
                throw new ArgumentNullException(nameof(nibelungEventData));
            }

            MtuSize = nibelungEventData.MtuSize;
            OldMtuSize = nibelungEventData.OldMtuSize;
            Origin = nibelungEventData.Origin == CyveZo.Nibelung.Communication.Base.ATT.MtuSizeChangeOrigin.Master
                                                    ? MtuSizeChangeOrigin.Master
                                                    : MtuSizeChangeOrigin.Slave;
        }

        public override string ToString() => $"MtuSize: {MtuSize} (was {OldMtuSize}), Origin: {Origin}";
    }
}
