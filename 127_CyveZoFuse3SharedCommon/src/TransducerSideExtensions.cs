using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.HardwareExtensions;

namespace CyveZo.Fuse3.Shared.Common
{
    /// <summary>
    /// Maps the side a receiver reports to the ear; an unassigned side maps to EarSide.None.
    /// </summary>
    public static class TransducerSideExtensions
    {
        public static EarSide ToEarSide(this TransducerSide side)
        {
            switch (side)
            {
                case TransducerSide.Left:
                    return EarSide.Left;
                case TransducerSide.Right:
                    return EarSide.Right;
                default:
                    return EarSide.None;
            }
        }
    }
}
