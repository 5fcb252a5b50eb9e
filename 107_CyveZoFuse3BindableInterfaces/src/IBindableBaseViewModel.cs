/*
 * Joins property-change and data-error notification with a string-keyed error dictionary, whose
 * contents stay mutable behind the get-only property.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace CyveZo.Fuse3.Bindable.Interfaces
{
    public interface IBindableBaseViewModel : INotifyPropertyChanged, INotifyDataErrorInfo
    {
        IDictionary<string, string> ErrorsDictionary { get; }
    }
}
