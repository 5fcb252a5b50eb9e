using System.Windows.Controls;

namespace CyveZo.Fuse2.CurveAdjustmentControl
{
    /// <summary>
    /// The curve adjustment grid: passes itself as the parameter of its cell-selection command, with
    /// ResetCellSelction set when the selection is to start over.
    /// </summary>
    public class CurveAdjustmentGrid : Control
    {
        public bool ResetCellSelction { get; set; }
    }
}
