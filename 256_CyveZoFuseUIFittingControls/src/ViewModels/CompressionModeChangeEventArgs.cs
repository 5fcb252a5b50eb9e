/*
 * Carries an ear side and a linked-UI flag, both fixed at construction, as event data for a
 * compression mode change.
 */
using System;
using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.UI.FittingControls.ViewModels
{
    public class CompressionModeChangeEventArgs : EventArgs
    {
        public CompressionModeChangeEventArgs(EarSide side, bool IsUILinked)
        {
            this.Side = side;
            this.WasUILinked = IsUILinked;
        }

        public bool WasUILinked { get; private set; }

        public EarSide Side { get; private set; }
    }
}
