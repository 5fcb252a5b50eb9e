using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using CyveZo.XPlatform.Common;
using Prism.Commands;
using Prism.Mvvm;

namespace CyveZo.Fuse2.Controls.Support
{
    /// <summary>
    /// One entry of the main screen's navigation tree: its header, its state in the navigation
    /// bar, and the action that navigates to its target view.
    /// </summary>
    public class NavigationItem : BindableBase
    {
        private ObjectName _Header;
        private bool _IsVisible = true;
        private bool _IsEnabled = true;
        private bool _IsSelected;
        private bool _IsChecked;
        private bool _IsFeatureDisabled;
        private bool _IsOpened;
        private double _HorizontalOffset;
        private double _VerticalOffset;
        private double _MinWidth;
        private ObjectName _ToolTip;

        public NavigationItem()
        {
            SubNavigationItems = new ObservableCollection<NavigationItem>();
            NavigateCommand = new DelegateCommand(() => NavigateAction?.Invoke());
        }

        /// <summary>
        /// An item placed at the given position of its navigation bar.
        /// </summary>
        public NavigationItem(int position)
            : this()
        {
            Position = position;
        }

        /// <summary>
        /// A separator between items of a navigation bar; it navigates nowhere and is never selected.
        /// </summary>
        public static NavigationItem SeparatorNavigationItem(int position = 0)
        {
            return new NavigationItem(position) { DataType = NavigationDataType.SeparatorDefault, IsSelectable = false };
        }

        public string NavigationID { get; set; }

        public string ParentID { get; set; }

        public string AutomationID { get; set; }

        public ObservableCollection<NavigationItem> SubNavigationItems { get; }

        /// <summary>
        /// Action run by <see cref="NavigateCommand"/>, set by the module that owns the target.
        /// </summary>
        public Action NavigateAction { get; set; }

        /// <summary>
        /// Name of the view the item navigates to.
        /// </summary>
        public string Target { get; set; }

        public ICommand NavigateCommand { get; }

        /// <summary>
        /// Run on the item that was selected when another selectable item is selected.
        /// </summary>
        public ICommand NavigatedCommand { get; set; }

        /// <summary>
        /// The item clicked first in the navigation bar, shared by every bar.
        /// </summary>
        public static string FirstClickNavigationID { get; set; }

        public NavigationDataType DataType { get; set; }

        /// <summary>
        /// What the item shows beside its header, of the kind DataType names (a toast's view model).
        /// </summary>
        public object Data { get; set; }

        /// <summary>
        /// Whether the item is to be highlighted as the current one besides its own target.
        /// </summary>
        public Func<bool> HighLightCriteria { get; set; } = () => false;

        public bool IsSelectable { get; set; } = true;

        /// <summary>
        /// Place of the item in its navigation bar, lowest first.
        /// </summary>
        public int Position { get; set; }

        public bool IsOpened
        {
            get => _IsOpened;
            set => SetProperty(ref _IsOpened, value);
        }

        public double HorizontalOffset
        {
            get => _HorizontalOffset;
            set => SetProperty(ref _HorizontalOffset, value);
        }

        public double VerticalOffset
        {
            get => _VerticalOffset;
            set => SetProperty(ref _VerticalOffset, value);
        }

        public double MinWidth
        {
            get => _MinWidth;
            set => SetProperty(ref _MinWidth, value);
        }

        public ObjectName Header
        {
            get => _Header;
            set => SetProperty(ref _Header, value);
        }

        /// <summary>
        /// Text shown over the item, such as why it is disabled.
        /// </summary>
        public ObjectName ToolTip
        {
            get => _ToolTip;
            set => SetProperty(ref _ToolTip, value);
        }

        public bool IsVisible
        {
            get => _IsVisible;
            set => SetProperty(ref _IsVisible, value);
        }

        public bool IsEnabled
        {
            get => _IsEnabled;
            set => SetProperty(ref _IsEnabled, value);
        }

        public bool IsSelected
        {
            get => _IsSelected;
            set => SetProperty(ref _IsSelected, value);
        }

        /// <summary>
        /// Whether the item's entry shows as checked in its drop-down (the program strip's chosen environment).
        /// </summary>
        public bool IsChecked
        {
            get => _IsChecked;
            set => SetProperty(ref _IsChecked, value);
        }

        public bool IsFeatureDisabled
        {
            get => _IsFeatureDisabled;
            set => SetProperty(ref _IsFeatureDisabled, value);
        }
    }
}
