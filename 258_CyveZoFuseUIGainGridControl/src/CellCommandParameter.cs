/*
 * Carries the invoking cell and its mouse event args to routed commands.
 */
using System;

namespace CyveZo.Fuse.UI.GainGridControl
{
    public class CellCommandParameter
    {
        public Cell InvokerCell { get; set; }
        public object EventArgs { get; set; }
    }
}
