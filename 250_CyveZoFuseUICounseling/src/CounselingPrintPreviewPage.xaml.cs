using CyveZo.Fuse.Support;
using System;
using System.Windows;
using System.Windows.Controls;

namespace CyveZo.Fuse.UI.Counseling
{
    /// <summary>
    /// Print preview page for a counseling asset
    /// </summary>
    public partial class CounselingPrintPreviewPage : Page, ICloneable
    {
        #region Private Variables

        /// <summary>
        /// CounselingPrintPreviewViewModel
        /// </summary>
        private CounselingPrintPreviewViewModel _ViewModel;

        /// <summary>
        /// PrintManager instance
        /// </summary>
        private PrintManager _PrintManager;

        #endregion //Private Variables

        #region Constructor(s)
        /// <summary>
        /// Initializes a new instance of the CounselingPrintPreviewPage class.
        /// </summary>
        /// <param name="presenter">presenter</param>
        /// <param name="datafile">datafile</param>
        /// <param name="printManager">printManager</param>
        public CounselingPrintPreviewPage( AssetPresenter presenter, string datafile, PrintManager printManager )
        {
            // The print manager is kept so that Clone can build a new page with the same
            // arguments.
            _PrintManager = printManager;
            _ViewModel = new CounselingPrintPreviewViewModel( presenter, datafile, printManager );

            InitializeComponent();

            // The page binds to the print data only, not to the view model itself.
            this.DataContext = _ViewModel.PrintData;
        }
        #endregion //Constructor(s)

        #region ICloneable

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <returns>A new page for the same presenter and data file.</returns>
        public object Clone()
        {
            // Clone builds a fresh view model, so the asset image and print data are recomputed,
            // not shared.
            return new CounselingPrintPreviewPage( _ViewModel.Presenter, _ViewModel.DataFile, _PrintManager );
        }

        #endregion ICloneable
    }
}
