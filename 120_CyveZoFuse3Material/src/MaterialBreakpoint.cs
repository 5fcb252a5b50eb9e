using System.Windows;

namespace CyveZo.Fuse3.Material
{
    /// <summary>
    /// Holds the range and grid values for a material size.
    /// </summary>
    public class MaterialBreakpoint : MaterialBindableBaseViewModel
    {
        // Material size associated with the columns
        private MaterialSizes _MaterialSize;

        /// <summary>
        /// Gets the material size associated with the columns.
        /// </summary>
        public MaterialSizes MaterialSize
        {
            get => this._MaterialSize;
            private set => this.SetProperty(ref this._MaterialSize, value);
        }

        // Start Range of material size container
        private int _StartRange;

        /// <summary>
        /// Gets the start range of material size container.
        /// </summary>
        public int StartRange
        {
            get => this._StartRange;
            private set => this.SetProperty(ref this._StartRange, value);
        }

        // End range of material size container
        private int _EndRange;

        /// <summary>
        /// Gets the end range of material size container.
        /// </summary>
        public int EndRange
        {
            get => this._EndRange;
            private set => this.SetProperty(ref this._EndRange, value);
        }

        // Total number of columns in the container
        private int _TotalColumns;

        /// <summary>
        /// Gets the total number of columns in the container.
        /// </summary>
        public int TotalColumns
        {
            get => this._TotalColumns;
            private set => this.SetProperty(ref this._TotalColumns, value);
        }

        // Material Grid Gutter Size
        private int _GutterSize;

        /// <summary>
        /// Gets the material grid gutter size.
        /// </summary>
        public int GutterSize
        {
            get => this._GutterSize;
            private set => this.SetProperty(ref this._GutterSize, value);
        }

        // Material Grid Margin Size
        private int _MarginSize;

        /// <summary>
        /// Gets the material grid margin size.
        /// </summary>
        public int MarginSize
        {
            get => this._MarginSize;
            private set => this.SetProperty(ref this._MarginSize, value);
        }

        /// <summary>
        /// Default Constructor.
        /// </summary>
        public MaterialBreakpoint(MaterialSizes materialSize)
        {
            this.MaterialSize = materialSize;

            // Ranges are half-open in effect: each size starts where the previous one ends, so 600
            // is both the XSmall end and the Small start.
            switch (materialSize)
            {
                case MaterialSizes.XSmall:
                    this.StartRange = 0;
                    this.EndRange = 600;
                    this.TotalColumns = 4;
                    this.GutterSize = 4;
                    this.MarginSize = 4;
                    break;
                case MaterialSizes.Small:
                    this.StartRange = 600;
                    this.EndRange = 1024;
                    this.TotalColumns = 8;
                    this.GutterSize = 8;
                    this.MarginSize = 8;
                    break;
                case MaterialSizes.Medium:
                    this.StartRange = 1024;
                    this.EndRange = 1440;
                    this.TotalColumns = 12;
                    this.GutterSize = 16;
                    this.MarginSize = 16;
                    break;
                case MaterialSizes.Large:
                    this.StartRange = 1440;
                    this.EndRange = 1920;
                    this.TotalColumns = 12;
                    this.GutterSize = 24;
                    this.MarginSize = 24;
                    break;
                case MaterialSizes.XLarge:
                    this.StartRange = 1920;
                    // XLarge has no upper bound, so any width from 1920 upward falls into it.
                    this.EndRange = int.MaxValue;
                    this.TotalColumns = 12;
                    this.GutterSize = 32;
                    this.MarginSize = 32;
                    break;
                // An unrecognised size gets all zeros, which makes MaterialColumnMap return 0 for
                // every input.
                default:
                    this.StartRange = 0;
                    this.EndRange = 0;
                    this.TotalColumns = 0;
                    this.GutterSize = 0;
                    this.MarginSize = 0;
                    break;
            }
        }

        /// <summary>
        /// Return the number of available columns by provided number.
        /// </summary>
        public int MaterialColumnMap(int columns)
        {
            int newColumns = 0;

            // The size is detected by column count, not by MaterialSize, so Medium, Large and
            // XLarge (all 12) share the pass-through branch.
            if (this.TotalColumns == 4) //xsmall
            {
                // Requests outside 1 to 12 match no case and leave newColumns at 0. For example, 3
                // maps to 4 here and 5 maps to 4 on Small.
                switch (columns)
                {
                    case 1:
                    case 2:
                        newColumns = 2;
                        break;
                    case 3:
                    case 4:
                    case 5:
                    case 6:
                    case 7:
                    case 8:
                    case 9:
                    case 10:
                    case 11:
                    case 12:
                        newColumns = 4;
                        break;
                }
            }
            else if (this.TotalColumns == 8) // small
            {
                switch (columns)
                {
                    case 1:
                    case 2:
                        newColumns = 2;
                        break;
                    case 3:
                    case 4:
                    case 5:
                        newColumns = 4;
                        break;
                    case 6:
                    case 7:
                    case 8:
                    case 9:
                    case 10:
                    case 11:
                    case 12:
                        newColumns = 8;
                        break;
                }
            }
            else
            {
                // On 12-column sizes the request is kept as is and only clamped below, so 15
                // becomes 12 and -3 becomes 0.
                newColumns = columns;
            }

            // Caps the result at the grid width. This is the only limit applied to the
            // pass-through branch.
            if (newColumns > this.TotalColumns)
            {
                newColumns = this.TotalColumns;
            }

            if (newColumns < 0)
            {
                newColumns = 0;
            }

            return newColumns;
        }
        /// <summary>
        /// Return the number of available offset columns by provided number.
        /// </summary>
        public int MaterialOffsetMap(int columns)
        {
            int newColumns = 0;

            // Offsets are dropped entirely on 4- and 8-column grids, so offset layouts collapse to
            // full-width rows there.
            if (this.TotalColumns == 4 || this.TotalColumns == 8) // xsmall and small
            {
                newColumns = 0;
            }
            else
            {
                // Unlike column counts, offsets are returned without clamping, so negative or
                // oversized values pass straight through.
                newColumns = columns;
            }
            return newColumns;
        }
    }
}
