/*
 * Layout variants an accessory card can take, from horizontal to extra-short vertical.
 */
using System.ComponentModel.DataAnnotations;

namespace CyveZo.Fuse2.Accessories.Accessories.Support
{
    public enum AccessoryCardType
    {
        Horizontal,

        Vertical,

        ShortVertical,

        XShortVertical
    }
}
