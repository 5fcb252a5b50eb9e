using CyveZo.Ratatosk;
using CyveZo.XPlatform.Common;
using System.Runtime.CompilerServices;

namespace CyveZo.Fuse2.DeviceAccessLayer
{
    internal static class EarSideExtensions
    {
        /// <summary>
        /// Every value other than Left and Right maps to Side.Both.
        /// </summary>
        internal static Side ToRatatoskSide(this EarSide side)
        {
            var result = Side.Both;

            switch (side)
            {
                case EarSide.Left:
                    result = Side.Left;
                    break;

                case EarSide.Right:
                    result = Side.Right;
                    break;

                case EarSide.None:
                case EarSide.Both:
                    break;
            }

            return result;
        }
        /// <summary>
        /// Only combines Left with Right into Both. Any other pair leaves side unchanged, so
        /// Include(Left) on Both gives Both.
        /// </summary>
        public static Side Include(this ref Side side, Side otherSide)
        {
            if ((side == Side.Left) && (otherSide == Side.Right))
            {
                side = Side.Both;
            }
            else if ((side == Side.Right) && (otherSide == Side.Left))
            {
                side = Side.Both;
            }

            return side;
        }

        /// <summary>
        /// Only splits Both. Excluding Right from Left leaves Left.
        /// </summary>
        public static Side Exclude(this ref Side side, Side otherSide)
        {
            if ((side == Side.Both) && (otherSide == Side.Right))
            {
                side = Side.Left;
            }
            else if ((side == Side.Both) && (otherSide == Side.Left))
            {
                side = Side.Right;
            }

            return side;
        }

        public static bool Includes(this Side side, Side otherSide)
        {
            return side == otherSide || side == Side.Both;
        }
    }
}
