/*
 * A bindable sidebar section with its own items, title and checked flag. Setting IsExpanded
 * reports the section's view name through ExpandedAction. SetExpanded changes the same state
 * without that report, for updates that must not feed back into the handler.
 */
using System.Collections.ObjectModel;
using Prism.Mvvm;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.Fitting.Support
{
    public class GpsSection : BindableBase
    {
        public string ViewName { get; }
        public ObservableCollection<GpsItem> GpsItems { get; set; }

        public System.Action<string> ExpandedAction { get; set; }

        private bool _IgnoreExpandedAction;

        private ObjectName _Title;
        public ObjectName Title
        {
            get => _Title;
            set
            {
                SetProperty(ref _Title, value);
            }
        }

        private bool _IsChecked;
        public bool IsChecked
        {
            get => _IsChecked;
            set
            {
                SetProperty(ref _IsChecked, value);
            }
        }

        private bool _IsExpanded;
        public bool IsExpanded
        {
            get => _IsExpanded;
            set
            {
                SetProperty(ref _IsExpanded, value);

                // The callback fires on every set, even when SetProperty found the value
                // unchanged.
                if (!_IgnoreExpandedAction)
                {
                    ExpandedAction?.Invoke(ViewName);
                }
            }
        }

        public GpsSection(string viewName)
        {
            ViewName = viewName;
            GpsItems = new ObservableCollection<GpsItem>();
        }

        public void SetExpanded(bool isExpanded)
        {
            // The flag wraps the property set rather than the field, so bindings still get the
            // change notification and only the callback is skipped.
            _IgnoreExpandedAction = true;
            IsExpanded = isExpanded;
            _IgnoreExpandedAction = false;
        }

        public override string ToString()
        {
            return $"{nameof(GpsSection)} - {Title} | {ViewName}";
        }
    }
}
