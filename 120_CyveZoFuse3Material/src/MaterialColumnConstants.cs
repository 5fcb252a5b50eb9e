/*
 * Shared preset column layouts on a 12-column grid, each holding the same span and offsets for
 * XLarge, Large and Medium only. For any other size, MaterialColumns.FindMaterialColumnOrDefault
 * falls back to the last entry, so a Small lookup gets the Medium values. Static readonly stops
 * only reassignment of the field; the collections and their MaterialColumn items stay mutable, and
 * any change is seen by every user of these fields.
 */
using System.Windows;

namespace CyveZo.Fuse3.Material
{
    public static class MaterialColumnConstants
    {
        /// <summary>
        /// Each item starts at GetMaxColumns for its size and is then set to 12, the most the
        /// Columns setter allows.
        /// </summary>
        public static readonly MaterialColumns FullMaterialColumns = new MaterialColumns()
        {
            new MaterialColumn(MaterialSizes.XLarge) { Columns = 12 },
            new MaterialColumn(MaterialSizes.Large) { Columns = 12 },
            new MaterialColumn(MaterialSizes.Medium) { Columns = 12 },
        };

        /// <summary>
        /// Two of these side by side fill the 12 columns.
        /// </summary>
        public static readonly MaterialColumns HalfMaterialColumns = new MaterialColumns()
        {
            new MaterialColumn(MaterialSizes.XLarge) { Columns = 6 },
            new MaterialColumn(MaterialSizes.Large) { Columns = 6 },
            new MaterialColumn(MaterialSizes.Medium) { Columns = 6 },
        };

        /// <summary>
        /// Five columns, so two of these plus MiddleMaterialColumns (5 + 2 + 5) make up 12.
        /// </summary>
        public static readonly MaterialColumns HalfWithMiddleMaterialColumns = new MaterialColumns()
        {
            new MaterialColumn(MaterialSizes.XLarge) { Columns = 5 },
            new MaterialColumn(MaterialSizes.Large) { Columns = 5 },
            new MaterialColumn(MaterialSizes.Medium) { Columns = 5 },
        };

        public static readonly MaterialColumns MiddleMaterialColumns = new MaterialColumns()
        {
            new MaterialColumn(MaterialSizes.XLarge) { Columns = 2 },
            new MaterialColumn(MaterialSizes.Large) { Columns = 2 },
            new MaterialColumn(MaterialSizes.Medium) { Columns = 2 },
        };

        /// <summary>
        /// Span plus right offset is 6, so this pairs with RightHalfSkipMiddleMaterialColumns (1 +
        /// 5) to fill 12 columns.
        /// </summary>
        public static readonly MaterialColumns LeftHalfSkipMiddleMaterialColumns = new MaterialColumns()
        {
            new MaterialColumn(MaterialSizes.XLarge) { Columns = 5, RightOffset = 1 },
            new MaterialColumn(MaterialSizes.Large) { Columns = 5, RightOffset = 1 },
            new MaterialColumn(MaterialSizes.Medium) { Columns = 5, RightOffset = 1 },
        };

        public static readonly MaterialColumns RightHalfSkipMiddleMaterialColumns = new MaterialColumns()
        {
            new MaterialColumn(MaterialSizes.XLarge) { Columns = 5, LeftOffset = 1 },
            new MaterialColumn(MaterialSizes.Large) { Columns = 5, LeftOffset = 1 },
            new MaterialColumn(MaterialSizes.Medium) { Columns = 5, LeftOffset = 1 },
        };

        /// <summary>
        /// Left offset 7 plus span 5 reaches column 12, leaving the first seven columns empty.
        /// </summary>
        public static readonly MaterialColumns RightHalfSkipLeftAndMiddleMaterialColumns = new MaterialColumns()
        {
            new MaterialColumn(MaterialSizes.XLarge) { Columns = 5, LeftOffset = 7 },
            new MaterialColumn(MaterialSizes.Large) { Columns = 5, LeftOffset = 7 },
            new MaterialColumn(MaterialSizes.Medium) { Columns = 5, LeftOffset = 7 },
        };
    }   // end-class: MaterialColumnConstants
}
