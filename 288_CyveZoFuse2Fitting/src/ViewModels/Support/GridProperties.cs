/*
 * Describes a grid's shape: RowsCount follows RowTitles, and ColumnsCount adds one title column to
 * the frequencies, so 3 frequencies give 4 columns.
 */
namespace CyveZo.Fuse2.Fitting.ViewModels.Support
{
    using System.Collections.Generic;
    using CyveZo.XPlatform.Common;

    internal class GridProperties
    {
        public List<short> Frequencies { get; set; }

        public List<InputLevel> InputLevels { get; set; }

        public List<string> RowTitles { get; set; }

        public int RowsCount => RowTitles?.Count ?? 0;

        public int ColumnsCount => Frequencies == null ? 0 : Frequencies.Count + 1;
    }
}
