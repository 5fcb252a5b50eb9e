using System.Collections.ObjectModel;
using System.Windows.Input;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse3.Theme.Interfaces
{
    /// <summary>
    /// An entry of a menu: found by its ID, placed under its parent and sorted by SortIndex.
    /// </summary>
    public interface ICyveZoMenuItem
    {
        string ID { get; set; }

        string ParentID { get; set; }

        int SortIndex { get; set; }

        ObjectName Title { get; set; }

        ICommand Command { get; set; }

        object CommandParameter { get; set; }

        ObservableCollection<ICyveZoMenuItem> Children { get; set; }

        ICyveZoMenuItem Parent { get; set; }

        bool IsChecked { get; set; }
    }
}
