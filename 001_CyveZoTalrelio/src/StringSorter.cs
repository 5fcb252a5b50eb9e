/*
 * Orders VersionInfo rows in a GridView by the column whose header was last clicked. The caller
 * sets HeaderClicked and Direction before sorting, and the header text decides which field is
 * compared.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Controls;
using CyveZo.Fuse.DomainSupport;

namespace CyveZo.Talrelio
{
    class StringSorter : IComparer
    {
        public GridViewColumnHeader HeaderClicked { get; set; }
        public ListSortDirection Direction { get; set; }

        int IComparer.Compare(object x, object y)
        {
            VersionInfo v1 = x as VersionInfo;
            VersionInfo v2 = y as VersionInfo;
            int result = 0;

            // Any header text other than the five listed leaves result at 0, so all rows compare
            // equal.
            switch (HeaderClicked.Content.ToString())
            {
                case "Component":
                    result = String.Compare(v1.Name, v2.Name);
                    break;
                case "Path":
                    result = String.Compare(v1.FileName, v2.FileName);
                    break;
                case "Version":
                    // Compares version parts from most to least significant; for example, 2.1.x
                    // against 2.3.x returns 1 - 3 = -2.
                    if (v1.MajorVersion != v2.MajorVersion)
                        result = v1.MajorVersion - v2.MajorVersion;
                    else if (v1.MinorVersion != v2.MinorVersion)
                        result = v1.MinorVersion - v2.MinorVersion;
                    else if (v1.BuildNumber != v2.BuildNumber)
                        result = v1.BuildNumber - v2.BuildNumber;
                    else
                        result = v1.RevisionNumber - v2.RevisionNumber;
                    break;
                case "Date":
                    result = DateTime.Compare(v1.Date, v2.Date);
                    break;
                case "Size":
                    result = (int)(v1.Size - v2.Size);
                    break;
            }

            // Descending order negates the ascending result, so a -2 becomes 2.
            if (Direction == ListSortDirection.Descending)
                result *= -1;

            return result;
        }
    }
}
