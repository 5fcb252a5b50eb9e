using System.Windows;
using System.Windows.Controls;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.DomainFeatures;
using CyveZo.Fuse.DomainFeatures.HearingInstrument.BeepsVc.Impl;
using CyveZo.Fuse.DomainFeatures.HearingInstrument.BeepsVc.Interfaces;
using CyveZo.Fuse.DomainFeatures.HearingInstrument.Directionality.Impl;
using CyveZo.Fuse.DomainFeatures.HearingInstrument.Directionality.Interfaces;
using CyveZo.Fuse.DomainFeatures.HearingInstrument.Volume.Impl;
using CyveZo.Fuse.DomainFeatures.HearingInstrument.Volume.Interfaces;
using CyveZo.Fuse.DomainFeatures.HearingInstrument.ProgramButton.Impl;
using CyveZo.Fuse.DomainFeatures.HearingInstrument.ProgramButton.Interfaces;
using CyveZo.Fuse.UI.CustomControls.BeepsVc.ViewModels;

namespace CyveZo.Fuse.UI.CustomControls.BeepsVc.Views
{
    /// <summary>
    /// Interaction logic for ManualControls.xaml
    /// </summary>
    public partial class ManualControls : UserControl
    {
        /// <summary>
        /// Only loads the XAML layout. The code-behind adds nothing else, so whatever this control
        /// does is set up in its markup or its data context.
        /// </summary>
        public ManualControls()
        {
            InitializeComponent();
        }
    }
}
