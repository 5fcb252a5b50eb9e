using System.Collections.Generic;

namespace CyveZo.Fuse.UI.GainGridControl
{
    /// <summary>
    /// This interface represents a Gain Cell, 
    /// some properties are used by BindingSource and we need to keep them updated manualy
    /// we need to keep these also consistent along the control, as they are reverence properties. At the moment we dont have this logic
    /// in the binding source entities, so the implementer of this ( client ) shold keep those consistent
    /// <see cref="IGainCell.IsReadOnly"/>
    /// </summary>
    public interface IGainCell
    {
        /// <summary>
        /// Compared by reference in header click handling, so boxed values are never equal even
        /// with the same number.
        /// </summary>
        object Content { get; set; }

        bool IsHeader { get; set; }

        // don't forget to update IsReadOnly
        bool IsEnabled { get; set; }

        // don't forget to update IsEnabled
        bool IsReadOnly { get; set; }

        bool IsSelected { get; set; }

        int Row { get; set; }

        int Column { get; set; }

        /// <summary>
        /// Drag selection only spans cells whose AncestorsGroup equals the anchor's.
        /// </summary>
        string AncestorsGroup { get; set; }

        /// <summary>
        /// Children get the header's selection state; may be null for non-header cells.
        /// </summary>
        List<IGainCell> Children { get; set; }

        double Value { get; set; }
    }
}
