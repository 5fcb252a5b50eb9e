/*
 * Passes the page's viewBox element to each DocPresenter that becomes its DataContext, and stops
 * the list box from receiving mouse presses.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CyveZo.Fuse.UI.Counseling
{
  /// <summary>
  /// Interaction logic for DocPage.xaml
  /// </summary>
  public partial class DocPage : Page
  {
    public DocPage()
    {
      InitializeComponent();
      this.DataContextChanged += new DependencyPropertyChangedEventHandler(GridPage_DataContextChanged);
    }

    private void GridPage_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      DocPresenter presenter = this.DataContext as DocPresenter;

      // Null or non-DocPresenter contexts are ignored.
      if(presenter != null)
      {
        presenter.ViewBox = viewBox;
      }
    }


    private void listBox_PreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
      // Handling the preview event keeps mouse presses from reaching the list box.
      e.Handled = true;
    }

  }
}
