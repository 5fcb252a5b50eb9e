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
namespace CyveZo.Fuse.UI.CustomControls.BeepsVc.Views
{
    /// <summary>
    /// Interaction logic for Personalization.xaml
    /// </summary>
    public partial class Personalization : UserControl
    {
        /// <summary>
        /// Only loads the XAML layout; everything else this control shows or does comes from its
        /// markup and data context.
        /// </summary>
        public Personalization()
        {
            InitializeComponent();
        }
    }
}
