using System.Windows.Input;
using Prism.Mvvm;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.Controls.Support
{
    /// <summary>
    /// A selectable list entry holding a value and its title.
    /// </summary>
    public class GenericValueTitleItemViewModel<T> : BindableBase
    {
        private T _Value;
        public T Value
        {
            get { return _Value; }
            set { SetProperty(ref _Value, value); }
        }

        private ObjectName _Title;
        public ObjectName Title
        {
            get { return _Title; }
            set { SetProperty(ref _Title, value); }
        }

        private bool _IsSelected;
        public bool IsSelected
        {
            get { return _IsSelected; }
            set { SetProperty(ref _IsSelected, value); }
        }

        private bool _IsVisible;
        public bool IsVisible
        {
            get { return _IsVisible; }
            set { SetProperty(ref _IsVisible, value); }
        }

        private string _GroupName;
        public string GroupName
        {
            get { return _GroupName; }
            set { SetProperty(ref _GroupName, value); }
        }

        private string _AutomationId;
        public string AutomationId
        {
            get { return _AutomationId; }
            set { SetProperty(ref _AutomationId, value); }
        }

        private ICommand _Command;
        public ICommand Command
        {
            get { return _Command; }
            set { SetProperty(ref _Command, value); }
        }

        private object _CommandParameter;
        public object CommandParameter
        {
            get { return _CommandParameter; }
            set { SetProperty(ref _CommandParameter, value); }
        }
    }

    /// <summary>
    /// An entry with a second title: where two sides name the same value differently both are shown.
    /// </summary>
    public class GenericValueDoubleTitleItemViewModel<T> : GenericValueTitleItemViewModel<T>
    {
        private ObjectName _TitleTwo;
        public ObjectName TitleTwo
        {
            get { return _TitleTwo; }
            set { SetProperty(ref _TitleTwo, value); }
        }
    }

    /// <summary>
    /// A program entry: its program index and its title(s).
    /// </summary>
    public class IntDoubleItemViewModel : GenericValueDoubleTitleItemViewModel<int>
    {
    }
}
