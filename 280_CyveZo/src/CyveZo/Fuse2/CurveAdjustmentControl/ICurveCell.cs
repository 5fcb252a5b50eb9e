using System;
using System.Collections.Generic;

namespace CyveZo.Fuse2.CurveAdjustmentControl
{
    /// <summary>
    /// A cell of the curve adjustment grid, as the grid's cells (CurveCell, CurveCellViewModel and the
    /// screens' own cell view models) present it.
    /// </summary>
    public interface ICurveCell : ICloneable
    {
        object Content { get; set; }
        bool IsHeader { get; set; }
        bool IsReadOnly { get; set; }
        int Row { get; set; }
        int Column { get; set; }
        List<ICurveCell> Children { get; set; }
        string AncestorsGroup { get; set; }
        bool IsEnabled { get; set; }
        bool IsSelected { get; set; }
        bool IsEditing { get; set; }
        string AutomationId { get; set; }
    }
}
