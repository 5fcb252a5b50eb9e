/*
 * Describes the shape and display options of a gain grid. RowsCount comes from RowTitles, and
 * ColumnsCount from Frequencies plus one title column.
 */
using System.Collections.Generic;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.GainAdjustment.ViewModels.Support
{
    public class GainGridProperties
    {
        public bool HasCR
        {
            get; set;
        }

        public bool HasMPO
        {
            get; set;
        }

        public bool IsInHalfConnectedMode
        {
            get; set;
        }

        public bool IsSatisfy
        {
            get; set;
        }

        public bool IsLinear
        {
            get; set;
        }

        public bool IsOutputView
        {
            get; set;
        }
    
        public EarSide Side
        {
            get; set;
        }

        /// <summary>
        /// The default gives six rows, with row 0 as the header row; CellsCreator maps rows 1 to 3
        /// onto InputLevels.
        /// </summary>
        public List<string> RowTitles
        {
            get; set;
        } = new List<string>
        {
            "All",
            "50",
            "65",
            "80",
            "CR",
            "MPO",
        };

        public int RowsCount
        {
            get
            {
                // A null RowTitles gives zero rows.
                return RowTitles?.Count ?? 0;
            }
        }

        public List<short> Frequencies
        {
            get; set;
        }

        public int ColumnsCount
        {
            get
            {
                // Frequencies has no default, so the count is zero until it is set.
                return Frequencies != null ? Frequencies.Count + 1 : 0;
            }
        }

        public bool HasMidInputLevel
        {
            get; set;
        }

        /// <summary>
        /// Indexed by row minus one, so the first level belongs to grid row 1.
        /// </summary>
        public List<InputLevel> InputLevels
        {
            get; set;
        } = new List<InputLevel>
        {
            InputLevel.Soft, InputLevel.Medium, InputLevel.Loud,
        };

        public int HandleSize
        {
            get; set;
        }

        public bool IsDisplayingMinHandle
        {
            get; set;
        }
    }
}
