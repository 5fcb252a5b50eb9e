/*
 * An ObservableCollection of untyped objects with no added behaviour.
 */
using System.Collections.ObjectModel;

namespace CyveZo.Fuse2.Summary.ViewModels
{
    public class ListViewModel : ObservableCollection<object>
    {
        public ListViewModel()
        {
        }
    }
}
