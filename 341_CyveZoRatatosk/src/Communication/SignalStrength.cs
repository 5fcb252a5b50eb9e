/*
 * Holds one signal strength value per side and answers per-side queries through an indexer. The
 * indexer returns Left only for Side.Left; any other side, including Both, yields Right.
 */
namespace CyveZo.Ratatosk.Communication
{
    public class SignalStrength
    {
        protected SignalStrengthValue Left;
        protected SignalStrengthValue Right;

        protected SignalStrength()
        {
        }

        internal SignalStrength(SignalStrengthValue left, SignalStrengthValue right)
        {
            this.Left = left;
            this.Right = right;
        }

        public SignalStrengthValue this[Side side] => side == Side.Left ? Left : Right;

        public bool HasTimedOut(Side side)
        {
            var signalStrengthValue = this[side];
            return signalStrengthValue.HasTimedOut;
        }
    }
}
