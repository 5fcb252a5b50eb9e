using System.Windows.Controls;

namespace CyveZo.Fuse2.JALLERIX.Views
{
   /// <summary>
   /// Interaction logic for AboutVersionView.xaml
   /// </summary>
   public partial class AboutVersionView : ContentControl
   {
      /// <summary>
      /// Contains no logic beyond the XAML.
      /// </summary>
      public AboutVersionView()
      {
         InitializeComponent();
      }
   }
}
