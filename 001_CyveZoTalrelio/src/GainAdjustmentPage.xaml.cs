/*
 * Hosts the gain adjustment view in a WPF page. The constructor validates its services, builds a
 * GainAdjustmentViewModel and stores it in a dependency property for bindings. Dispose disposes
 * that view model. A preview mouse-move handler scrolls the view while the left button drags
 * across gain cells.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.Common.Validation;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.UI.CustomControls;
using CyveZo.Fuse.UI.GainGridControl;
using CyveZo.Fuse.UI.FittingControls;

namespace CyveZo.Talrelio
{
    public partial class GainAdjustmentPage : Page, IDisposable
    {
        /// <summary>
        /// The metadata default is a single view model instance shared by every page until the
        /// constructor sets the page's own.
        /// </summary>
        public static readonly DependencyProperty GainAdjustmentPageVMProperty = DependencyProperty.Register("GainAdjustmentPageVM", typeof(GainAdjustmentViewModel), typeof(GainAdjustmentPage), new PropertyMetadata(new GainAdjustmentViewModel()));
        public GainAdjustmentViewModel GainAdjustmentPageVM
        {
            get { return (GainAdjustmentViewModel)GetValue(GainAdjustmentPageVMProperty); }
            set { SetValue(GainAdjustmentPageVMProperty, value); }
        }


        public GainAdjustmentPage(ISession session,IStringServiceManager stringService)
        {
            (new ArgumentValidator()).VerifyParamsNonNull(session,stringService);
            InitializeComponent();

            // Replaces the shared default with a view model for this page; Dispose later disposes
            // whichever instance the property holds.
            GainAdjustmentPageVM = new GainAdjustmentViewModel(session, stringService, false);

        }

        private void OnScrollViewerPreviewMouseMove(object sender, MouseEventArgs e)
        {
            ScrollViewer scrollViewer = sender as ScrollViewer;

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                FrameworkElement originatingElement = e.OriginalSource as FrameworkElement;

                if (originatingElement != null && originatingElement.DataContext is IGainCell)
                {
                    // Sets the vertical offset to the pointer's Y within the scroll viewer plus
                    // 0.8. For example, a pointer at Y 150 sets the offset to 150.8, so the
                    // content follows the drag.
                    double curPos = Mouse.GetPosition(scrollViewer).Y;
                    scrollViewer.ScrollToVerticalOffset(curPos + 0.8);
                }
            }

            // Left unhandled so the mouse move keeps routing to the gain cells.
            e.Handled = false;
        }

        #region IDisposable Members

        public void Dispose()
        {
            GainAdjustmentPageVM.Dispose();
        }

        #endregion
    }
}
