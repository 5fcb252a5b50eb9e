/*
 * Provides timeline filters and their matches for a HierarchyData filter, and signals data changes
 * through DataSourceChanged.
 */
using System;
using System.Collections;

namespace CyveZo.Fuse2.Controls.Extended.WPF
{
    public interface ITimeLineDataProvider
    {
        event EventHandler DataSourceChanged;
        IEnumerable GetMatches(HierarchyData filter);
        IEnumerable GetFilters();
    }
}
