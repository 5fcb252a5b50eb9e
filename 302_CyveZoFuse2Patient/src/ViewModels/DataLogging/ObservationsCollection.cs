/*
 * Observable collection of Observation view models, raising collection-change events.
 */
using System.Collections.ObjectModel;

namespace CyveZo.Fuse2.Patient.ViewModels.DataLogging
{
    public class ObservationsCollection : ObservableCollection<Observation>
    {
    }
}
