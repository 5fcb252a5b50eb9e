/*
 * Renders the items of a WPF ItemsControl into a paginated FixedDocument. GetGeneratedReport first
 * hooks the bar chart found in the item at the given index so its x-axis labels come from the
 * day-string callback. It then scrolls the host ScrollViewer through the base class and restores
 * the saved offset, sizes pages from a PrintDialog's printable area, and paints each item into a
 * 192-DPI image. Images are stacked into panels, and a panel becomes a new FixedPage whenever the
 * next item would not fit. Dispose and DisposeControl queue their cleanup on the UI dispatcher at
 * ContextIdle priority.
 */
using CyveZo.Fuse2.Controls.Chart;
using CyveZo.Fuse2.Controls.Extended.WPF;
using CyveZo.Fuse2.UICommon;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace CyveZo.Fuse2.Patient.Support
{
#nullable disable
    public class GenerateXpsReport : BaseGenerateXpsReport, IDisposable
    {
        private readonly ILogger _Logger;

        private ItemsControl _ItemsControlToPrint;
        private PrintDialog _PrintDialog;
        /// <summary>
        /// Kept as a field so Dispose can clear its DataContext and BindingGroup.
        /// </summary>
        private FixedDocument _Document;
        /// <summary>
        /// Turns the integer x-axis value of the bar chart into the label text.
        /// </summary>
        private Func<int, ObjectName> _GetDayString;
        /// <summary>
        /// Container index whose visual tree holds the BarChart to relabel.
        /// </summary>
        private int _VolOverTimeIndex;
        /// <summary>
        /// Held so Dispose can detach the label handler.
        /// </summary>
        private BarChart _BarChart;

        public GenerateXpsReport(ItemsControl itemsControlToPrintParam
            , ILogger logger
            , Func<int, ObjectName> getDayString
            , int volOverTimeIndex)
        {
            _ItemsControlToPrint = itemsControlToPrintParam;
            _Logger = logger;
            _GetDayString = getDayString;
            _VolOverTimeIndex = volOverTimeIndex;
        }

        public override async Task<FixedDocument> GetGeneratedReport()
        {
            // With no control to print, no document is built and the caller gets null.
            if (_ItemsControlToPrint == null)
            {
                return null;
            }
            // The label handler is attached before any item is painted into a bitmap.
            UpdateVolOverTimeChart();

            // The ItemsControl must sit inside a ScrollViewer, because the result is used without
            // a null check; the offset is saved so the scrolling done by AnimateScrollAsync can be
            // undone.
            ScrollViewer printScrollViewer = VisualTreeHelpers.FindAncestor<ScrollViewer>(_ItemsControlToPrint);
            var saveScrollPosition = printScrollViewer.VerticalOffset;

            await base.AnimateScrollAsync(printScrollViewer);

            printScrollViewer.ScrollToVerticalOffset(saveScrollPosition);

            _PrintDialog = new PrintDialog(); //Allows us to use a print dialog, which has the prop we need to filter by the right printer size
            var pageSize = new Size(_PrintDialog.PrintableAreaWidth, _PrintDialog.PrintableAreaHeight);

            _Document = new FixedDocument();
            _Document.DocumentPaginator.PageSize = pageSize;

            StackPanel stackPanelPrintContainer = base.CreateNewPrintStackPanel(pageSize); //Create New, Empy Panel
            // Passed by ref because PrintItemsControl swaps in a fresh panel each time a page
            // fills; on return the variable holds the last panel, which is not yet on any page.
            PrintItemsControl(_ItemsControlToPrint, pageSize, ref stackPanelPrintContainer, _Document);

            // A panel gets a Parent only when AddDocumentPage puts it on a FixedPage, so an orphan
            // panel holds the leftover items and becomes the final page; with zero items this adds
            // a single empty page.
            if (stackPanelPrintContainer.Parent == null)
            {
                AddDocumentPage(_Document, stackPanelPrintContainer, pageSize);
            }
            stackPanelPrintContainer = null;

            return _Document;
        }

        public override void PrintItemsControl(ItemsControl itemsControlToPrint, Size pageSize, ref StackPanel stackPanelPrintContainer, FixedDocument printDocument)
        {
            // A null control gives a count of zero, so the loop does not run.
            int itemsCount = itemsControlToPrint?.ItemContainerGenerator.Items.Count ?? 0;
            for (int i = 0; i < itemsCount; i++)
            {
                // Each item has its own try block, so a failure is logged and only that item is
                // skipped.
                try
                {
                    FrameworkElement itemElement = (FrameworkElement)itemsControlToPrint.ItemContainerGenerator.ContainerFromIndex(i);

                    Rectangle viewItemPaintedRectangle = base.ConvertControlToPaintedRectangle(itemElement, pageSize);

                    double totalHeight = stackPanelPrintContainer.ActualHeight + viewItemPaintedRectangle.Height;
                    // Example with a page height of 1056: a panel at 700 plus an item of 320 gives
                    // 1080, which exceeds it, so a page is closed first; an item of 290 gives 1050
                    // and stays on the current panel. An item taller than the page minus 60 always
                    // closes the current panel, whatever it holds, and then goes alone onto the
                    // new one.
                    if (totalHeight + 60 > pageSize.Height) // Adding extra space (60 px) for a page break gap at bottom of page
                    {
                        AddDocumentPage(printDocument, stackPanelPrintContainer, pageSize);
                        stackPanelPrintContainer = base.CreateNewPrintStackPanel(pageSize); //Create New, Empy Panel
                    }

                    AddPrintItemToStackPanel(viewItemPaintedRectangle, stackPanelPrintContainer);
                }
                catch (Exception ex)
                {
                    _Logger?.Log("Error in PrintItemsControl: " + ex.Message, Category.Error);
                }
            }
        }

        private void OnFormatXAxisLabel(object sender, EventArgs e)
        {
            // Only FormatLabelEventArgs are handled; their Value is read as the integer day passed
            // to the label callback.
            if (e is FormatLabelEventArgs dayEvent)
            {
                int day = (int)dayEvent.Value;
                dayEvent.Label = _GetDayString.Invoke(day);
            }
        }

        private void UpdateVolOverTimeChart()
        {
            DependencyObject dp = _ItemsControlToPrint.ItemContainerGenerator.ContainerFromIndex(_VolOverTimeIndex);
            // If no BarChart is found, no handler is attached and Dispose has nothing to detach.
            _BarChart = VisualTreeHelpers.FindChild<BarChart>(dp);
            if (_BarChart != null)
            {
                _BarChart.FormatXAxisLabel += new EventHandler(OnFormatXAxisLabel);
            }
        }

        private void AddPrintItemToStackPanel(Rectangle rectangleToBePrinted, StackPanel stackPanelPrintContainer)
        {
            if (rectangleToBePrinted == null || stackPanelPrintContainer == null)
            {
                _Logger?.Log("In AddPrintItemToStackPanel with NULL parameters", Category.Debug);
                return;
            }

            try
            {
                BitmapSource? bitmapSource = null;
                try
                {
                    // 192 DPI is twice the WPF baseline of 96, giving a sharper image; if the
                    // conversion fails, the error is logged and the item is left out.
                    bitmapSource = ImageLib.ToBitmapSource(rectangleToBePrinted, 192);
                }
                catch (Exception ex)
                {
                    _Logger?.Log("Error in AddPrintItemToStackPanel ToBitmapSource: " + ex.Message, Category.Error);
                }
            
                if (bitmapSource != null)
                {
                    // The explicit size keeps the image at the rectangle's layout size, whatever
                    // the bitmap's pixel count.
                    Image imageWithBitmapSavedForPrinting = new Image()
                    {
                        Source = bitmapSource,
                        Width = rectangleToBePrinted.ActualWidth,
                        Height = rectangleToBePrinted.ActualHeight
                    };
                    stackPanelPrintContainer.Children.Add(imageWithBitmapSavedForPrinting);
                }
                bitmapSource = null;
            }
            catch (Exception ex)
            {
                _Logger?.Log("Error in AddPrintItemToStackPanel: " + ex.Message, Category.Error);
            }
        }

        private void AddDocumentPage(FixedDocument document, StackPanel stackPanelPrintContainer, Size pageSize)
        {
            // Add the Final StackPanel container to the last page of the document
            FixedPage fixedPage = new FixedPage();
            fixedPage.Width = pageSize.Width;
            fixedPage.Height = pageSize.Height;
            fixedPage.Children.Add(stackPanelPrintContainer);
            // Measure, Arrange and UpdateLayout lay out the page at its full size before it is
            // added to the document.
            fixedPage.Measure(pageSize);
            fixedPage.Arrange(new Rect(new Size(pageSize.Width, pageSize.Height)));
            fixedPage.UpdateLayout();

            PageContent pageContent = new PageContent();
            ((System.Windows.Markup.IAddChild)pageContent).AddChild(fixedPage);
            document.Pages.Add(pageContent);
        }

        public void DisposeControl()
        {
            // base.Dispose() calls the base implementation directly, so this class's chart,
            // document and print-dialog cleanup does not run here; only the control's DataContext
            // is cleared, later and on the dispatcher.
            base.Dispose();
            // Requires a running WPF Application, since Application.Current is used without a
            // check.
            Application.Current.Dispatcher.BeginInvoke(() =>
            {
                if (_ItemsControlToPrint != null)
                {
                    _ItemsControlToPrint.DataContext = null;
                    _ItemsControlToPrint = null;
                }
            }, System.Windows.Threading.DispatcherPriority.ContextIdle);
        }

        public override void Dispose()
        {
            // Dispatch to the UI thread
            Application.Current.Dispatcher.BeginInvoke(() =>
            {
                if (_BarChart != null)
                {
                    _BarChart.FormatXAxisLabel -= OnFormatXAxisLabel;
                    _BarChart = null; // Explicitly release reference
                }

                if (_Document != null)
                {
                    _Document.DataContext = null;
                    (_Document as System.Windows.FrameworkContentElement).BindingGroup = (BindingGroup)null;                
                    _Document = null; // Explicitly release reference
                }

                if (_PrintDialog != null)
                {
                    _PrintDialog.PrintQueue = null;
                    _PrintDialog = null; // Explicitly release reference
                }
            }, System.Windows.Threading.DispatcherPriority.ContextIdle);

            // These calls run at once on the calling thread; when Dispose is called on the UI
            // thread, the dispatched cleanup above is still queued at that point.
            GC.SuppressFinalize(this);
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }
    }
}
