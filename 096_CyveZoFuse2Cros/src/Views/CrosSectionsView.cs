/*
 * WPF view for the CROS sections page. It is bound to CrosMainWindowViewModel and reports through
 * IRegionsContainer the region names it hosts.
 */
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse2.Cros.ViewModels;
using System.Collections.Generic;

namespace CyveZo.Fuse2.Cros.Views
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;


    public partial class CrosSectionsView : ContentPresenter, IRegionsContainer
    {
        private IList<string>? _Regions;

        public CrosSectionsView(CrosMainWindowViewModel crosSectionsViewModel)
        {
            DataContext = crosSectionsViewModel;
            InitializeComponent();
        }

        public IList<string> Regions
        {
            // Builds the list on first read and returns that same list afterwards. CrosModule
            // binds views to three of these names.
            get { return _Regions ?? (_Regions = new List<string> { "CrosChartsContent", "CrosPrograms", "CrosProgramStrip", "CrosContent", "CrosFooterContent" }); }
        }

        public bool NotAutoPopulate { get; set; }
        
        public bool IsPopulated { get; set; }
    }
}
