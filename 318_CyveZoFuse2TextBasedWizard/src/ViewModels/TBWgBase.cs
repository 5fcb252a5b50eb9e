/*
 * Base for wizard view-model nodes, holding only which ear the node belongs to.
 */
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.TextBasedWizard.ViewModels
{
    public class TBWgBase
    {
        private EarSide _Side;
        public EarSide Side
        {
            get { return _Side; }
            set { _Side = value; }
        }

    }
}
