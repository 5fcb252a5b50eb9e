/*
 * Renders a WPF ItemsControl into a paginated FixedDocument for printing. GetGeneratedReport first
 * animates the enclosing ScrollViewer from top to bottom and waits for the animation's Completed
 * event through a TaskCompletionSource, then puts the scroll position back. It then draws each
 * item container into a scaled Rectangle, turns that into a bitmap Image and stacks the images
 * into panels, closing a panel as a FixedPage whenever the next image would not fit. Programs
 * sections are opened up so their inner items can fall on separate pages. PrintReport sends the
 * finished document to the printer, and Dispose releases everything only while CanDispose is true.
 */
using CyveZo.Fuse2.Controls.Extended.WPF;
using CyveZo.Fuse2.Summary.Interfaces;
using CyveZo.Fuse2.Summary.ViewModels;
using CyveZo.Fuse2.UICommon;
using CyveZo.XPlatform.Logging.Interfaces;
using System;
using System.Printing;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace CyveZo.Fuse2.Summary.Support
{
    /// <summary>
    /// Generates an XPS report.
    /// </summary>
    public class GenerateXpsReport : IDisposable
    {
        #region -- Constants -

        /// <summary>
        /// Margin in layout units. It is counted twice per axis, so 60 units of each page dimension
        /// are kept free when items are scaled and when page breaks are decided.
        /// </summary>
        private const double VERTICAL_PRINT_MARGIN = 30;
        private const double HORIZONTAL_PRINT_MARGIN = 30;
        /// <summary>
        /// Scroll target that AnimateScrollAsync uses when the viewer reports a ScrollableHeight of
        /// zero, in place of a zero-length range.
        /// </summary>
        private const double SCROLL_IMITATION_HEIGHT = 20000d;

        #endregion

        #region  --- Private fields ---

        private readonly ILogger _Logger;
        /// <summary>
        /// The live control whose item containers are rendered; Dispose clears its DataContext and
        /// drops the reference.
        /// </summary>
        private ItemsControl _ItemsControlToPrint;
        /// <summary>
        /// Created by GetGeneratedReport and used again by PrintReport, so PrintReport needs a
        /// finished generation first.
        /// </summary>
        private PrintDialog _PrintDialog;
        private FixedDocument _Document;
        private ISummaryReportService _SummaryReportService;
        /// <summary>
        /// Set from the first AnimateScrollAsync call until Dispose; while it is set,
        /// GetGeneratedReport skips generation and returns whatever _Document holds.
        /// </summary>
        private TaskCompletionSource<bool> _Tcs;
        private DoubleAnimation _ScrollAnimation;

        #endregion

        #region --- Public fields ---

        /// <summary>Gets or sets a flag that specifies whether the report can be disposed. </summary>
        public bool CanDispose { get; set; }

        #endregion

        #region --- Construction ---

        /// <summary>
        /// Initializes a new instance of the <see cref="GenerateXpsReport"/> class.
        /// </summary>
        /// <param name="itemsControlToPrintParam">The items control to print.</param>
        /// <param name="logger">The logger.</param>
        /// <param name="summaryReportService">Summary report service.</param>
        public GenerateXpsReport(ItemsControl itemsControlToPrintParam, ILogger logger, ISummaryReportService summaryReportService)
        {
            _ItemsControlToPrint = itemsControlToPrintParam;
            _Logger = logger;
            _SummaryReportService = summaryReportService;
        }

        #endregion

        #region --- Internal Methods ---

        /// <summary>
        /// Gets the generated report.
        /// </summary>
        /// <returns></returns>
        internal async Task<FixedDocument> GetGeneratedReport()
        {
            ItemsControl itemsControlToPrint = _ItemsControlToPrint;
            if (itemsControlToPrint == null)
            {
                return null;
            }

            // The enclosing ScrollViewer drives the scroll pass; its current offset is saved so
            // the view can return to it afterward.
            ScrollViewer printScrollViewer = itemsControlToPrint.FindAncestor<ScrollViewer>();
            double currentScrollPosition = printScrollViewer.VerticalOffset;

            // Because of the short-circuit, a call made while _Tcs is set neither animates nor
            // builds pages; otherwise execution resumes here only after ScrollAnimation_Completed
            // sets the result.
            if (_Tcs == null && await AnimateScrollAsync(printScrollViewer))
            {
                // The scroll pass is over before any container is read, so the user's scroll
                // position is restored before the pages are built.
                printScrollViewer.ScrollToVerticalOffset(currentScrollPosition);

                _PrintDialog = new PrintDialog();

                // The page size is the printable area reported by a new PrintDialog. It is fixed
                // here and reused for every page and every scaling step.
                System.Windows.Size pageSize = new System.Windows.Size(_PrintDialog.PrintableAreaWidth, _PrintDialog.PrintableAreaHeight);
                _Document = new FixedDocument();
                _Document.DocumentPaginator.PageSize = pageSize;

                // First page container; PrintItemsControl can replace it through ref each time a
                // page fills.
                StackPanel stackPanelPrintContainer = CreateNewPrintStackPanel(pageSize);

                // Print the UI to the containers
                PrintItemsControl(itemsControlToPrint, pageSize, ref stackPanelPrintContainer, _Document);

                // AddDocumentPage makes a panel a child of a FixedPage, so a null Parent means the
                // last panel has not been placed yet. When there are no items at all, this still
                // yields one page.
                if (stackPanelPrintContainer.Parent == null)
                {
                    AddDocumentPage(_Document, stackPanelPrintContainer, pageSize);
                }

                // Clear objects
                stackPanelPrintContainer = null;

                // Blocks Dispose until some caller sets CanDispose back to true.
                CanDispose = false;
            }

            return _Document;
        }

        /// <summary>
        /// Prints the report.
        /// </summary>
        internal void PrintReport()
        {
            // Relies on _PrintDialog and _Document from GetGeneratedReport. The pages keep the
            // size taken from the printable area at generation time, whatever the user picks in
            // the dialog.
            if (_PrintDialog.ShowDialog() == true)
            {
                _PrintDialog.PrintDocument(_Document.DocumentPaginator, "PrintReport");
            }
        }

        /// <summary>
        /// Prints the items control.
        /// </summary>
        /// <param name="itemsControlToPrint">The items control to print.</param>
        /// <param name="pageSize">Size of the page.</param>
        /// <param name="stackPanelPrintContainer">The stack panel print container.</param>
        /// <param name="printDocument">The print document.</param>
        internal void PrintItemsControl(ItemsControl itemsControlToPrint, System.Windows.Size pageSize, ref StackPanel stackPanelPrintContainer, FixedDocument printDocument)
        {
            // A null control counts as zero items, so the loop does not run.
            int itemCount = itemsControlToPrint?.ItemContainerGenerator.Items.Count ?? 0;
            for (int i = 0; i < itemCount; i++)
            {
                try
                {
                    FrameworkElement itemsControlItemI = (FrameworkElement)itemsControlToPrint.ItemContainerGenerator.ContainerFromIndex(i);
                    // An item is drawn whole unless its DataContext is a ReportSectionViewModel
                    // whose SectionContent is a ProgramsViewModel; such a section is split into
                    // its inner items instead.
                    if (itemsControlItemI.DataContext is not ReportSectionViewModel || (itemsControlItemI.DataContext as ReportSectionViewModel).SectionContent is not ProgramsViewModel)
                    {
                        Rectangle rectangleOfItemI = ConvertControlToPaintedRectangle(itemsControlItemI, pageSize);
                        double newStackPanelHeight = stackPanelPrintContainer.ActualHeight + rectangleOfItemI.Height;
                        // Page break check. With a page height of 1056, a panel at 700 and an item
                        // 400 tall give 700 + 400 + 60 = 1160 > 1056, so the current page is
                        // closed and the item starts a new one.
                        if (newStackPanelHeight + VERTICAL_PRINT_MARGIN * 2 > pageSize.Height)
                        {
                            AddDocumentPage(printDocument, stackPanelPrintContainer, pageSize);
                            // The new panel is handed back through ref, so the caller and later
                            // iterations keep filling it.
                            stackPanelPrintContainer = CreateNewPrintStackPanel(pageSize);
                        }

                        AddPrintItemToStackPanel(rectangleOfItemI, stackPanelPrintContainer, pageSize);
                    }
                    else
                    {
                        // Finds the nested list of the programs section; when none is found the
                        // section adds nothing to the report.
                        ItemsControl itemsControlToPrintProgram = GetProgramsItemsControl(itemsControlItemI);
                        if (itemsControlToPrintProgram != null)
                        {
                            PrintProgramItemsControl(itemsControlToPrintProgram, pageSize, ref stackPanelPrintContainer, printDocument);
                        }
                    }
                }
                catch (Exception e)
                {
                    // A failing item is logged and left out, and the loop goes on with the next
                    // index.
                    _Logger?.Log("Error in PrintItemsControl: " + e.Message, Category.Exception);
                }
                finally
                {
                    // Forces a full collection after every item, successful or not, before the
                    // next bitmap is rendered.
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                }
            }
        }

        #endregion

        #region -- Private Methods ---

        /// <summary>
        /// Prints the items control.
        /// </summary>
        /// <param name="itemsControlToPrint">The items control to print.</param>
        /// <param name="pageSize">Size of the page.</param>
        /// <param name="stackPanelPrintContainer">The stack panel print container.</param>
        /// <param name="printDocument">The print document.</param>
        private void PrintProgramItemsControl(ItemsControl itemsControlToPrint, System.Windows.Size pageSize, ref StackPanel stackPanelPrintContainer, FixedDocument printDocument)
        {
            int itemCount = itemsControlToPrint?.ItemContainerGenerator.Items.Count ?? 0;
            for (int i = 0; i < itemCount; i++)
            {
                try
                {
                    FrameworkElement itemsControlItemI = (FrameworkElement)itemsControlToPrint.ItemContainerGenerator.ContainerFromIndex(i);

                    // Places items the same way as PrintItemsControl, but a nested programs
                    // section is skipped here rather than opened up, so splitting goes only one
                    // level deep.
                    if (itemsControlItemI.DataContext is not ReportSectionViewModel || (itemsControlItemI.DataContext as ReportSectionViewModel).SectionContent is not ProgramsViewModel)
                    {
                        Rectangle rectangleOfItemI = ConvertControlToPaintedRectangle(itemsControlItemI, pageSize);
                        double newStackPanelHeight = stackPanelPrintContainer.ActualHeight + rectangleOfItemI.Height;
                        if (newStackPanelHeight + VERTICAL_PRINT_MARGIN * 2 > pageSize.Height)
                        {
                            AddDocumentPage(printDocument, stackPanelPrintContainer, pageSize);
                            stackPanelPrintContainer = CreateNewPrintStackPanel(pageSize);
                        }

                        AddPrintItemToStackPanel(rectangleOfItemI, stackPanelPrintContainer, pageSize);
                    }
                }
                catch (Exception e)
                {
                    _Logger?.Log("Error in PrintPROGRAMItemsControl: " + e.Message, Category.Exception);
                }
                finally
                {
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                }
            }
        }

        /// <summary>
        /// Gets the programs items control.
        /// </summary>
        /// <param name="itemsControlItemI">The items control item i.</param>
        /// <returns></returns>
        private ItemsControl GetProgramsItemsControl(FrameworkElement itemsControlItemI)
        {
            ItemsControl itemsControlToPrint = null;
            if (itemsControlItemI != null)
            {
                // GetChild with index 0 throws when the container has no visual children;
                // PrintItemsControl's catch logs that case.
                DependencyObject child = VisualTreeHelper.GetChild(itemsControlItemI, 0);
                // FindChild is an extension method used to search below that first child.
                itemsControlToPrint = child.FindChild<ItemsControl>();
            }

            return itemsControlToPrint;
        }

        /// <summary>
        /// Adds the print item to stack panel.
        /// </summary>
        /// <param name="rectangleToBePrinted">The rectangle to be printed.</param>
        /// <param name="stackPanelPrintContainer">The stack panel print container.</param>
        /// <param name="pageSize">Size of the page.</param>
        private void AddPrintItemToStackPanel(Rectangle rectangleToBePrinted, StackPanel stackPanelPrintContainer, System.Windows.Size pageSize)
        {
            if (rectangleToBePrinted == null || stackPanelPrintContainer == null)
            {
                _Logger?.Log("In AddPrintItemToStackPanel with NULL parameters", Category.Warning);
                return;
            }

            try
            {
                BitmapSource rectangleBitmap = null;

                try
                {
                    // ToBitmapSource is an extension method. 192 is passed first, and 96 only
                    // after a failure, with forced collections in between.
                    rectangleBitmap = rectangleToBePrinted.ToBitmapSource(192);
                }
                catch (Exception ex)
                {
                    _Logger?.Log("Error in AddPrintItemToStackPanel ToBitmapSource: " + ex.Message, Category.Debug);
                    try
                    {
                        GC.Collect();
                        GC.WaitForPendingFinalizers();
                        GC.Collect();
                        //We want 192 but we try the fallback 96 quality in case of memory problem
                        rectangleBitmap = rectangleToBePrinted.ToBitmapSource(96);
                    }
                    catch (Exception exe)
                    {
                        _Logger?.Log("Error in AddPrintItemToStackPanel ToBitmapSource: " + exe.Message, Category.Exception);
                    }
                }

                // If both attempts fail the item is dropped, so the page ends up shorter and the
                // report keeps going.
                if (rectangleBitmap != null)
                {
                    // The Image takes the rectangle's arranged size, so its height matches the
                    // Height used in the page break check.
                    Image imageToAddToDocument = new Image()
                    {
                        Source = rectangleBitmap,
                        Width = rectangleToBePrinted.ActualWidth,
                        Height = rectangleToBePrinted.ActualHeight,
                    };

                    stackPanelPrintContainer.Children.Add(imageToAddToDocument);
                }

                rectangleBitmap = null;
            }
            catch (Exception ex)
            {
                _Logger?.Log("Error in AddPrintItemToStackPanel: " + ex.Message, Category.Exception);
            }
        }

        /// <summary>
        /// Adds the document page.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="stackPanelPrintContainer">The stack panel print container.</param>
        /// <param name="pageSize">Size of the page.</param>
        private void AddDocumentPage(FixedDocument document, StackPanel stackPanelPrintContainer, System.Windows.Size pageSize)
        {
            // Create a new document page and set its size
            FixedPage docPage =
            new FixedPage
            {
                Width = pageSize.Width,
                Height = pageSize.Height
            };

            // Add the printing container to the page
            docPage.Children.Add(_SummaryReportService.GetDateTimePanel(pageSize));
            // This makes the panel the page's child, which sets the Parent that GetGeneratedReport
            // checks. The date-time panel from the service goes in ahead of it.
            docPage.Children.Add(stackPanelPrintContainer);

            // Layout and update the page before printing
            docPage.Measure(pageSize);
            // Measure, Arrange and UpdateLayout run before the page is wrapped in PageContent, so
            // the page is laid out at the target size when it is paginated.
            docPage.Arrange(new Rect(new System.Windows.Size(pageSize.Width, pageSize.Height)));
            docPage.UpdateLayout();

            // Add the page to the document
            PageContent pageContent = new PageContent();
            ((System.Windows.Markup.IAddChild)pageContent).AddChild(docPage);
            // Pages are appended in call order, which is the order items were read from the
            // control.
            document.Pages.Add(pageContent);
        }

        /// <summary>
        /// Converts the control to painted rectangle.
        /// </summary>
        /// <param name="controlToConvert">The control to convert.</param>
        /// <param name="pageSize">Size of the page.</param>
        /// <returns></returns>
        private Rectangle ConvertControlToPaintedRectangle(FrameworkElement controlToConvert, System.Windows.Size pageSize)
        {
            double resizingFactor = (pageSize.Width - HORIZONTAL_PRINT_MARGIN * 2) / controlToConvert.ActualWidth;
            double resizingFactorHeight = (pageSize.Height - VERTICAL_PRINT_MARGIN * 2) / controlToConvert.ActualHeight;
            // The smaller factor wins, so the item fits both axes of the printable area and may be
            // enlarged. With an 816×1056 page and a 1200×600 control, the factors are 756/1200 =
            // 0.63 and 996/600 = 1.66, giving 756×378. A 400×100 control gets min(1.89, 9.96),
            // giving 756×189.
            resizingFactor = resizingFactorHeight > resizingFactor ? resizingFactor : resizingFactorHeight;
            Rectangle rectangleControl = new Rectangle()
            {
                Width = controlToConvert.ActualWidth * resizingFactor,
                Height = controlToConvert.ActualHeight * resizingFactor,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch,
            };

            // Use a visualBrush to paint the control into a rectangle with 
            // according width and height factors
            VisualBrush brush = new VisualBrush(controlToConvert)
            {
                AlignmentX = AlignmentX.Left,
                AlignmentY = AlignmentY.Top,
                Stretch = Stretch.Uniform
            };

            // Set the painted image as the rectangle's brush
            rectangleControl.Fill = brush;

            // Layout and update the rectangle before returning it 
            // to be printed
            rectangleControl.Measure(new System.Windows.Size(pageSize.Width, pageSize.Height));
            // Measuring and arranging against the full page sets the rectangle's ActualWidth and
            // ActualHeight before AddPrintItemToStackPanel reads them.
            rectangleControl.Arrange(new Rect(new System.Windows.Size(pageSize.Width, pageSize.Height)));
            rectangleControl.UpdateLayout();
            return rectangleControl;
        }

        /// <summary>
        /// Creates the new print stack panel.
        /// </summary>
        /// <param name="pageSize">Size of the page.</param>
        /// <returns></returns>
        private StackPanel CreateNewPrintStackPanel(System.Windows.Size pageSize)
        {
            StackPanel stackPanelPrintContainer = new StackPanel() { HorizontalAlignment = HorizontalAlignment.Stretch, VerticalAlignment = VerticalAlignment.Top };
            // Margins are left 30, top 60, right 30, bottom 30, so items start 60 units below the
            // page's top edge.
            stackPanelPrintContainer.Margin = new Thickness(HORIZONTAL_PRINT_MARGIN, VERTICAL_PRINT_MARGIN * 2, HORIZONTAL_PRINT_MARGIN, VERTICAL_PRINT_MARGIN);
            // Laid out while still empty, so a new panel starts with a measured ActualHeight
            // before the first item is added.
            stackPanelPrintContainer.Measure(new System.Windows.Size(pageSize.Width, pageSize.Height));
            stackPanelPrintContainer.Arrange(new Rect(new System.Windows.Size(pageSize.Width, pageSize.Height)));
            return stackPanelPrintContainer;
        }

        #endregion

        #region - ScrollViewerHelper -

        /// <summary>
        /// Animates the scroll.
        /// </summary>
        /// <param name="scrollViewer">The scroll viewer.</param>
        /// <returns></returns>
        private Task<bool> AnimateScrollAsync(ScrollViewer scrollViewer)
        {
            // Each call creates a new source and replaces the previous one; GetGeneratedReport
            // awaits the task of this one.
            _Tcs = new TaskCompletionSource<bool>();

            // The animation always starts at 0, whatever the current offset, and ends at the full
            // scrollable height.
            double scrollValue = scrollViewer.ScrollableHeight == 0 ? SCROLL_IMITATION_HEIGHT : scrollViewer.ScrollableHeight;

            _ScrollAnimation = new()
            {
                From = 0,
                To = scrollValue
            };
            _ScrollAnimation.Completed += ScrollAnimation_Completed;
            // Animates the attached VerticalOffsetProperty of ScrollViewerVerticalOffsetWritable
            // on the viewer.
            scrollViewer.BeginAnimation(ScrollViewerVerticalOffsetWritable.VerticalOffsetProperty, _ScrollAnimation);

            return _Tcs.Task;
        }

        private void ScrollAnimation_Completed(object sender, EventArgs e)
        {
            //Detach event
            if (_ScrollAnimation != null)
            {
                _ScrollAnimation.Completed -= ScrollAnimation_Completed;
            }

            // Completing the task resumes GetGeneratedReport after its await.
            _Tcs.SetResult(true);
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // Nothing is released while a generated report has left CanDispose false.
            if (CanDispose)
            {
                // Cleared right away, so the next GetGeneratedReport call runs a new scroll pass
                // and rebuilds the document.
                _Tcs = null;
                // The cleanup is queued on the application dispatcher at ContextIdle and runs
                // asynchronously, not before this method returns.
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (_ScrollAnimation != null)
                    {
                        _ScrollAnimation.Completed -= ScrollAnimation_Completed;
                    }

                    if (_ItemsControlToPrint != null)
                    {
                        // This clears the DataContext of the live control that was passed to the
                        // constructor, not of a copy.
                        _ItemsControlToPrint.DataContext = null;
                        _ItemsControlToPrint = null;
                    }

                    if (_Document != null)
                    {
                        _Document.ClearChildren();
                        _Document.DataContext = null;
                        _Document.BindingGroup = null;
                        _Document = null;
                    }

                    if (_PrintDialog != null)
                    {
                        _PrintDialog.PrintQueue = null;
                        _PrintDialog = null;
                    }
                }), System.Windows.Threading.DispatcherPriority.ContextIdle);

                GC.SuppressFinalize(this);
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }

        #endregion
    }
}
