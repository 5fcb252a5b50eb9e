using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Controls;
using CyveZo.Fuse.Common;

namespace Cyvezo.Fuse.UI.Translation
{
    /// <summary>
    /// Orders the translation window's rows by the column whose header was clicked; set
    /// HeaderClicked before sorting.
    /// </summary>
    class StringSorter : IComparer
    {
        public GridViewColumn HeaderClicked { get; set; }
        public ListSortDirection Direction { get; set; }

        int IComparer.Compare(object x, object y)
        {
            ObjectName o1 = x as ObjectName;
            ObjectName o2 = y as ObjectName;
            int result = 0;

            // Matches on the header text; a column without one (Edit, Review) leaves the order.
            switch (Convert.ToString(HeaderClicked.Header, CultureInfo.InvariantCulture))
            {
                case "ID":
                    result = o1.StringID.CompareTo(o2.StringID);
                    break;
                case "Original":
                    result = String.Compare(o1.OriginalString, o2.OriginalString, StringComparison.CurrentCulture);
                    break;
                case "Translation":
                    result = String.Compare(o1.StringValue, o2.StringValue, StringComparison.CurrentCulture);
                    break;
                case "State":
                    result = String.Compare(o1.State, o2.State, StringComparison.CurrentCulture);
                    break;
            }

            if (Direction == ListSortDirection.Descending)
                result *= -1;

            return result;
        }
    }
}
