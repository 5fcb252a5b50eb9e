/*
 * Immutable event data for an MTU change: the new size, the previous size and the side that
 * started it. Sizes are int here although IAttController.MtuSize is a ushort, so every ushort
 * value fits.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace CyveZo.Nibelung.Communication.Base.ATT
{
    [ExcludeFromCodeCoverage]
    public sealed class MtuSizeChangedEventArgs : EventArgs
    {
        #region Properties

        public int MtuSize { get; }
        public int OldMtuSize { get; }
        public MtuSizeChangeOrigin Origin { get; }

        #endregion

        #region Constructors

        public MtuSizeChangedEventArgs(int mtuSize, int oldMtuSize, MtuSizeChangeOrigin origin)
        {
            MtuSize = mtuSize;
            OldMtuSize = oldMtuSize;
            Origin = origin;
        }

        #endregion

        #region Overrides

        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            return $"MtuSize: {MtuSize} (was {OldMtuSize}), Origin: {Origin}";
        }

        #endregion
    }
}
