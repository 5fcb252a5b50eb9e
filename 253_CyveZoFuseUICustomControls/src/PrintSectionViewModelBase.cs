using System;
using System.Collections.ObjectModel;
using System.Windows;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.UI.Support.ViewModelSupport;

namespace CyveZo.Fuse.UI.CustomControls
{
    /// <summary>
    /// Base of a dispenser print section: its header, its title/value rows and whether it shows.
    /// </summary>
    public abstract class PrintSectionViewModelBase : ViewModelBase
    {
        private Visibility _SectionVisibility = Visibility.Collapsed;
        private ObjectName _SectionHeader;
        private ObservableCollection<Tuple<ObjectName, ObjectName>> _SettingValuePairs;

        protected PrintSectionViewModelBase(IStringServiceManager strService)
            : base(strService)
        {
        }

        public Visibility SectionVisibility
        {
            get { return _SectionVisibility; }
            set { _SectionVisibility = value; RaisePropertyChanged("SectionVisibility"); }
        }

        public ObjectName SectionHeader
        {
            get { return _SectionHeader; }
            set { _SectionHeader = value; RaisePropertyChanged("SectionHeader"); }
        }

        public ObservableCollection<Tuple<ObjectName, ObjectName>> SettingValuePairs
        {
            get { return _SettingValuePairs; }
            set { _SettingValuePairs = value; RaisePropertyChanged("SettingValuePairs"); }
        }
    }
}
