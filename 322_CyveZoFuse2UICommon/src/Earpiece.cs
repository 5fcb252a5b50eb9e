/*
 * Pairs an earpiece type with its descriptive object name.
 */
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.UICommon
{
    public class Earpiece
    {
        public EarpieceTypes EarpieceType { get; set; }

        public ObjectName EarpieceDescription { get; set; }
    }
}
