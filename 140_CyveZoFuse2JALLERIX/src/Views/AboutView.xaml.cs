using CyveZo.Fuse2.JALLERIX.ViewModels;
using global::Prism.Regions;
using System.Collections.Generic;
using System.Windows.Controls;
using CyveZo.Fuse3.Presentation.Interfaces;

namespace CyveZo.Fuse2.JALLERIX.Views
{
   /// <summary>
   /// Interaction logic for AboutView.xaml
   /// </summary>
   public partial class AboutView : ContentControl, IRegionMemberLifetime, IRegionsContainer
   #region IRegionMemberLifetime

   {
      /// <summary>
      /// Gets or sets a value indicating whether this instance is considered as "keep alive".
      /// </summary>
      /// <remarks>
      /// When the <see cref="P:Prism.Regions.IRegionMemberLifetime.KeepAlive"/>
      /// value changes the <see cref="T:Prism.Regions.IRegionManager"/> must check if the <see cref="P:Prism.Regions.IRegionMemberLifetime.KeepAlive"/> property is set, and remove the instance from the <see cref="T:Prism.Regions.IRegionManager"/>.
      /// </remarks>
      public bool KeepAlive => false;

      #endregion IRegionMemberLifetime

      #region IRegionsContainer

      /// <summary>
      /// Names of the regions this view hosts; a new list is returned on every access.
      /// </summary>
      public IList<string> Regions => new List<string>{@"AboutDialogContent", @"AboutDialogNavigation"};
      /// <summary>
      /// Indication if this control should not be automatically added/removed from the its region.
      /// </summary>
      public bool NotAutoPopulate { get; set; }

      /// <summary>
      /// Indication if the control and its potential Controls containers is populated in its regions.
      /// </summary>
      public bool IsPopulated { get; set; }

      #endregion IRegionsContainer

      /// <summary>
      /// The view model is injected and set as DataContext, which the child views use to find their
      /// AboutViewModel.
      /// </summary>
      public AboutView(AboutViewModel viewModel)
      {
         InitializeComponent();

         this.DataContext = viewModel;
      }
   }
}
