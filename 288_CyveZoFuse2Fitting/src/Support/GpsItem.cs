/*
 * A bindable sidebar entry holding the view names it stands for, a checked flag and a title that
 * raise change notifications, plus an optional callback that Navigate runs only if one was set.
 */
using System.Collections.Generic;
using System.Linq;
using Prism.Mvvm;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.Fitting.Support
{
    public class GpsItem : BindableBase
    {
        public List<string> ViewNames { get; }
        public System.Action NavigateAction { get; set; }

        private bool _IsChecked;
        public bool IsChecked
        {
            get => _IsChecked;
            set
            {
                SetProperty(ref _IsChecked, value);
            }
        }

        private ObjectName _Title;
        public ObjectName Title
        {
            get => _Title;
            set
            {
                SetProperty(ref _Title, value);
            }
        }

        public GpsItem(params string[] viewNames)
        {
            // The params array is copied into a list; calling with no arguments gives an empty
            // list, not null.
            ViewNames = viewNames.ToList();
        }

        public void Navigate() => NavigateAction?.Invoke();

        public override string ToString()
        {
            return $"{nameof(GpsItem)} - {Title} | {ViewNames}";
        }
    }
}
