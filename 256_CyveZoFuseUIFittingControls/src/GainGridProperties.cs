/*
 * Describes a gain grid's layout and mode flags. The frequency list and the row title list set its
 * size, each plus one header line.
 */
using System.Collections.Generic;
using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.UI.FittingControls
{
    public class GainGridProperties
    {
        public bool HasCR { get; set; }

        public bool HasMPO { get; set; }

        public bool IsInHalfConnectedMode { get; set; }

        public bool IsSatisfy { get; set; }

        public bool IsLinear { get; set; }

        public bool IsOutputView { get; set; }

        public List<double> Frequencies { get; set; }

        public List<InputLevels> InputLevels { get; set; }

        public List<string> RowTitles { get; set; }

        public EarSide Side { get; set; }

        /// <summary>
        /// Row titles plus the header row, or 0 when there are no titles; for example, 5 titles
        /// give 6 rows.
        /// </summary>
        public int RowsCount
        {
            get
            {
                if (RowTitles != null)
                {
                    return (RowTitles.Count + 1);
                }

                return 0;
            }
        }

        /// <summary>
        /// Frequencies plus the header column, or 0 without a list; for example, 6 frequencies give
        /// 7 columns.
        /// </summary>
        public int ColumnsCount
        {
            get
            {
                if (Frequencies != null)
                {
                    return (Frequencies.Count + 1);
                }

                return 0;
            }
        }

        public bool HasMidInputLevel { get; set; }

        public int HandleSize { get; set; }

        public bool IsDisplayingMinHandle { get; set; }
    }
}
