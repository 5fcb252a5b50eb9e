using System.Collections.Generic;

namespace CyveZo.Fuse.UI.GainGridControl
{
    /// <summary>
    /// A plain <see cref="IGainCell"/>: the cells of the grid's design-time data.
    /// </summary>
    public class GainCell : IGainCell
    {
        public object Content { get; set; }

        public bool IsHeader { get; set; }

        public bool IsEnabled { get; set; } = true;

        public bool IsReadOnly { get; set; }

        public bool IsSelected { get; set; }

        public int Row { get; set; }

        public int Column { get; set; }

        public string AncestorsGroup { get; set; }

        public List<IGainCell> Children { get; set; }

        public double Value { get; set; }
    }
}
