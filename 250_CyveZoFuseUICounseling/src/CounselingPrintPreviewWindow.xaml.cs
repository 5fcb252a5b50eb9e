/*
 * Shows a counseling print preview page inside the window's frame and prints it with the same
 * PrintManager the page was built with.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using CyveZo.Fuse.UI.Support;


namespace CyveZo.Fuse.UI.Counseling
{
  /// <summary>
  /// Interaction logic for CounselingPrintPreviewWindow.xaml
  /// </summary>
  public partial class CounselingPrintPreviewWindow : Window
  {
    #region Data Members

    private PrintManager _PrintManager;
    private CounselingPrintPreviewPage _Page;

    #endregion

    #region Constructor
    public CounselingPrintPreviewWindow(AssetPresenter presenter, string datafile)
    {
      //validate
      if(presenter == null)
        throw new ArgumentException("Null AssetPresenter argument");

      // One PrintManager is shared: the page receives it at construction and the Print button
      // later prints through it.
      _PrintManager = new PrintManager();

      InitializeComponent();
      _Page = new CounselingPrintPreviewPage(presenter, datafile, _PrintManager);

      // frame exists only after InitializeComponent has run.
      frame.Content = _Page;

      
    }
    #endregion

    #region Event Handlers

    private void PrintButton_Click(object sender, RoutedEventArgs e)
    {
      _PrintManager.Print(_Page);
      // The window closes right after printing.
      Close();
    }
    #endregion
  }
}
