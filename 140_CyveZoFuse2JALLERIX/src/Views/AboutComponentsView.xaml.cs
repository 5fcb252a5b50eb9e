/*
 * Code-behind for a grid view. It replaces the DataGrid's built-in sort for the version column
 * with VersionComparer and leaves every other column to the default sort.
 */
using System.Windows.Controls;
using System.Windows.Data;
using CyveZo.Fuse2.JALLERIX.ViewModels;
using System.ComponentModel;

namespace CyveZo.Fuse2.JALLERIX.Views
{
   /// <summary>
   /// Interaction logic for AboutComponentsView.xaml
   /// </summary>
   public partial class AboutComponentsView : ContentControl
   {
      public AboutComponentsView()
      {
         InitializeComponent();
      }

      private void DataGrid_Sorting(object sender, DataGridSortingEventArgs e)
      {
         var column   = e.Column as DataGridTextColumn;
         var dataGrid = (DataGrid) sender;

         if (column == null || dataGrid == null)
         {
            return;
         }

         var boundProperty = column.Binding as System.Windows.Data.Binding;
         // Other columns return without setting Handled, so the grid's own sort applies to them.
         if (boundProperty.Path.Path != AboutComponentViewModel.VersionPropertyName)
         {
            return;
         }

         // Handled stops the DataGrid from also applying its default sort descriptions.
         e.Handled = true;

         // Unsorted (null) or descending becomes ascending; ascending becomes descending.
         var listSortDirection = column.SortDirection is ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending;
         column.SortDirection = listSortDirection;

         var view = (System.Windows.Data.ListCollectionView) CollectionViewSource.GetDefaultView(dataGrid.ItemsSource);
         view.CustomSort = new VersionComparer(listSortDirection == ListSortDirection.Ascending);
      }
   }
}
