using System.Windows;

namespace CyveZo.Fuse3.Material
{
    /// <summary>
    /// Holds the state for a <see cref="MaterialColumn"/>.
    /// </summary>
    public class MaterialColumn : MaterialBindableBaseViewModel
    {
        // Material size associated with the columns
        private MaterialSizes _MaterialSize;
        /// <summary>
        /// Gets or sets the material size associated with the columns.
        /// </summary>
        public MaterialSizes MaterialSize
        {
            get => this._MaterialSize;
            set => this.SetProperty(ref _MaterialSize, value);
        }

        // Number of columns
        private int _Columns;
        /// <summary>
        /// Gets or sets the number of columns.
        /// </summary>
        public int Columns
        {
            get => this._Columns;
            set
            {
                // Columns are clamped to 0 to 12 whatever the size, so 12 is accepted even on a
                // 4-column XSmall grid.
                if (value < 0)
                    value = 0;
                if (value > 12)
                    value = 12;
                this.SetProperty(ref _Columns, value);
            }
        }

        // Left offset of columns
        private int _LeftOffset;
        /// <summary>
        /// Gets or sets the left offset of columns.
        /// </summary>
        public int LeftOffset
        {
            get => this._LeftOffset;
            set
            {
                // Offsets stop at 11 so that at least one of the twelve columns is left for
                // content.
                if (value < 0)
                    value = 0;
                if (value > 11)
                    value = 11;
                this.SetProperty(ref _LeftOffset, value);
            }
        }

        // Right offset of columns
        private int _RightOffset;
        /// <summary>
        /// Gets or sets the right offset of columns.
        /// </summary>
        public int RightOffset
        {
            get => this._RightOffset;
            set
            {
                if (value < 0)
                    value = 0;
                if (value > 11)
                    value = 11;
                this.SetProperty(ref _RightOffset, value);
            }
        }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public MaterialColumn()
            : this(MaterialSizes.XLarge)
        {
        }

        /// <summary>
        /// Constructs material columns based upon the provided size.
        /// </summary>
        /// <param name="size"></param>
        public MaterialColumn(MaterialSizes size)
        {
            // The backing fields are assigned directly, so constructing a column raises no
            // property-changed notifications.
            this._MaterialSize =size;
            // The initial column count is the full width for the size, for example 4 for XSmall
            // and 12 for Medium.
            this._Columns = MaterialColumn.GetMaxColumns(size);
        }

        /// <summary>
        /// Gets the max available columns for a size category.
        /// </summary>
        /// <param name="materialSize"></param>
        /// <returns>Number of columns.</returns>
        public static int GetMaxColumns(MaterialSizes materialSize)
        {
            switch (materialSize)
            {
                case MaterialSizes.XSmall:
                    return 4;
                case MaterialSizes.Small:
                    return 8;
                case MaterialSizes.Medium:
                    return 12;
                case MaterialSizes.Large:
                    return 12;
                case MaterialSizes.XLarge:
                    return 12;
                default:
                    // An unknown size gets 1 column rather than 0, so a default column still takes
                    // up space.
                    return 1;
            }
        }   // end-method: GetMaxColumns
    }
}
