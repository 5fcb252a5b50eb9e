/*
 * Orders MediaWrapper items for a list view. SortId picks one of four comparison keys, and
 * Direction flips the sign of the result so that one key serves both ascending and descending
 * order. Null wrappers, null names and null frequencies sort before non-null ones before the flip,
 * so they lead in ascending order and trail in descending order. An unrecognised SortId makes
 * every pair compare as equal.
 */
using CyveZo.Fuse.UI.CustomWindows;
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows.Controls;
using MultiMediaSoundsDomain = CyveZo.Fuse.MultiMediaSounds;


namespace CyveZo.Talrelio
{
    public class AlphabeticSorter : IComparer<MediaWrapper>
    {
        #region Properties

        public GridViewColumnHeader HeaderClicked { get; set; }

        /// <summary>
        /// Any value other than Ascending reverses the order, not only Descending.
        /// </summary>
        public ListSortDirection Direction { get; set; }

        /// <summary>
        /// Selects the key in GetComparison and must match one of the case strings exactly, or no
        /// ordering is applied.
        /// </summary>
        public String SortId { get; set; }

        #endregion

        #region IComparer methods
        int IComparer<MediaWrapper>.Compare(MediaWrapper x, MediaWrapper y)
        {
            int comparison = this.GetComparison(x, y);

            if (this.Direction != ListSortDirection.Ascending)
                return comparison * -1; // reverse the order of the comparison

            return comparison;
        }

        /// <summary>
        /// Compares two MediaWrappers in an alphabetic sorting way
        /// </summary>
        /// <param name="x">MediaWrapper to compare</param>
        /// <param name="y">MediaWrapper to compare</param>
        private int GetComparison(MediaWrapper x, MediaWrapper y)
        {
            if (x == null && y == null)
                return 0;
            if (x == null)
                return -1;
            if (y == null)
                return 1;

            switch (this.SortId)
            {
                case "3288":
                    return CompacyveZoName(x, y);

                case "1538":
                    return CompareVolume(x, y);

                case "1263":
                    return CompareFrequency(x, y);

                case "*":
                    return CompareFavorites(x, y);

                default:
                    return 0;
            }
        }

        private static int CompacyveZoName(MediaWrapper x, MediaWrapper y)
        {
            if (x.Name == null && y.Name == null)
                return 0;
            if (x.Name == null)
                return -1;
            if (y.Name == null)
                return 1;

            // Compares the ToString text under current-culture rules, so the order can change with
            // the thread's culture.
            return String.Compare(x.Name.ToString(), y.Name.ToString(), StringComparison.CurrentCulture);
        }

        private static int CompareVolume(MediaWrapper x, MediaWrapper y)
        {
            // Orders by average intensity, so any gap between two values counts.
            return x.AverageIntensity.CompareTo(y.AverageIntensity);
        }

        private static int CompareFrequency(MediaWrapper x, MediaWrapper y)
        {
            if (x.Frequency == null && y.Frequency == null)
                return 0;
            if (x.Frequency == null)
                return -1;
            if (y.Frequency == null)
                return 1;

            // Orders by ascending ID: IDs 3 and 5 give -2, which places x first.
            return x.Frequency.ID - y.Frequency.ID;
        }

        private static int CompareFavorites(MediaWrapper x, MediaWrapper y)
        {
            // Recommended items come first in ascending order. If x is recommended and y is not,
            // the result is -1, and equal flags return 0.
            if (x.IsRecommended != y.IsRecommended)
            {
                if (!y.IsRecommended)
                    return -1;
                else
                    return 1;
            }
            return 0;
        }
        #endregion
    }
}
