/*
 * Shows a WinForms print preview of a WPF FixedDocument. PreviewReportType writes the document to
 * a temporary XPS file, reads it back as a FixedDocumentSequence and opens a modal
 * PrintPreviewDialog. The dialog's PrintPage handler renders one XPS page per call into a bitmap
 * and draws it, using _CurrentPage to track which page comes next. Closing the dialog detaches the
 * handlers and disposes the dialog, and Dispose deletes the temporary file.
 */
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.XPlatform.Logging.Interfaces;
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Globalization;
using System.IO;
using System.IO.Packaging;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Forms;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using Brushes = System.Windows.Media.Brushes;
using Pen = System.Windows.Media.Pen;
using PrintDocument = System.Drawing.Printing.PrintDocument;
using Size = System.Drawing.Size;

namespace CyveZo.Fuse2.Summary.Support
{
    public class ReportPreview : IDisposable
    {
        #region Private fields

        /// <summary>
        /// Client size of the preview window in pixels, 1056 wide by 800 high.
        /// </summary>
        private const int _Width = 1056;
        private const int _Height = 800;

        private readonly IConfigMan _ConfigMan;

        private readonly string _ReportName = "printPreview.xps";
        private readonly ICyveZoLogger _Logger;

        private FixedDocumentSequence _Document;
        private PrintPreviewDialog _PrintPreviewDialog;
        /// <summary>
        /// Index of the next page for Document_PrintPage; it goes back to 0 after the last page, so
        /// a new print or preview run starts from the first page.
        /// </summary>
        private int _CurrentPage;
        /// <summary>
        /// Set by GetXpsFormatFromFixedReport and later read by DeleteTemporaryFile.
        /// </summary>
        private string _TempFileFullPath;

        #endregion

        #region Construction

        /// <summary>
        /// Class constructor.
        /// </summary>
        /// <param name="configMan">The config manager.</param>
        /// <param name="logger">The logger.</param>
        public ReportPreview(IConfigMan configMan, ICyveZoLogger logger)
        {
            _ConfigMan = configMan;
            _Logger = logger;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Print preview the Fixed document.
        /// </summary>
        /// <param name="xpsReportDocument">The xps report document.</param>
        public void PreviewReportType(FixedDocument xpsReportDocument)
        {
            // A null report gives a null XpsDocument here, so no dialog is shown.
            XpsDocument xpsDocument = GetXpsFormatFromFixedReport(xpsReportDocument);
            if (xpsDocument != null)
            {
                #region Read in XPS Doc to PrintPreview

                _Document = xpsDocument.GetFixedDocumentSequence();
                xpsDocument.Close();

                // The package is also dropped from the process-wide PackageStore under its Uri
                // after the XPS file is closed.
                PackageStore.RemovePackage(xpsDocument.Uri);

                #endregion

                #region Initialise PrintPreview

                _PrintPreviewDialog = new PrintPreviewDialog();
                _PrintPreviewDialog.FormClosing += PrintPreviewDialog_FormClosing;
                _PrintPreviewDialog.ClientSize = new Size(_Width, _Height);
                _PrintPreviewDialog.Name = xpsReportDocument?.Name;
                _PrintPreviewDialog.StartPosition = FormStartPosition.CenterParent;
                _PrintPreviewDialog.Document = new PrintDocument();
                _PrintPreviewDialog.Document.DocumentName = _ReportName;
                _PrintPreviewDialog.Document.PrintPage += Document_PrintPage;
                // Modal; it returns only after the dialog has closed, and by then
                // PrintPreviewDialog_FormClosing has disposed it.
                _PrintPreviewDialog.ShowDialog();

                #endregion
            }
        }

        /// <summary>
        /// Here we are just moving the XPS doc contents into the Printpreview using recommended software features
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Document_PrintPage(object sender, PrintPageEventArgs e)
        {
            //Using default page size, Change the size of canvas to match.
            PrintDocument doc = _PrintPreviewDialog.Document;
            // PageSettings.Bounds is measured in hundredths of an inch.
            double width = doc.DefaultPageSettings.Bounds.Width;
            double height = doc.DefaultPageSettings.Bounds.Height;

            // The page count is recomputed on every call, and it is later compared with
            // _CurrentPage to decide whether more pages follow.
            _Document.DocumentPaginator.ComputePageCount();
            DocumentPage page = _Document.DocumentPaginator.GetPage(_CurrentPage);

            DrawingVisual drawVisual = new DrawingVisual();
            RenderTargetBitmap rt;

            using (DrawingContext drawingContext = drawVisual.RenderOpen())
            {
                //Draw new Visual from the page Contents
                drawingContext.DrawRectangle(new VisualBrush(page.Visual), new Pen(Brushes.Transparent, 0), new System.Windows.Rect(new System.Windows.Point(0, 0), page.Size));
            }

            page.Dispose();

            // At 100 DPI one pixel is one hundredth of an inch, the same unit as Bounds. A Letter
            // page with bounds 850×1100 gives a bitmap of 850×1100 pixels, and an 816×1056 unit
            // XPS page, at 96 units per inch, renders to exactly that size.
            rt = new RenderTargetBitmap((int)width, (int)height, 100, 100, PixelFormats.Pbgra32);
            rt.Render(drawVisual);

            //Encode RenderTarget bitmap as PNG
            using (MemoryStream memoryStream = new MemoryStream())
            {
                PngBitmapEncoder png = new PngBitmapEncoder();
                png.Frames.Add(BitmapFrame.Create(rt));
                png.Save(memoryStream);

                // The PNG round trip converts the WPF RenderTargetBitmap into a System.Drawing
                // Bitmap that the WinForms Graphics can draw.
                Bitmap bitmap = new Bitmap(memoryStream);
                Size size = bitmap.Size;

                //The goal of this pattern is to get DpiX value for current printPreview page 
                _PrintPreviewDialog.PrintPreviewControl.ScaleBitmapLogicalToDevice(ref bitmap);

                // Drawn at the page origin, stretched to the full default page bounds.
                e.Graphics.DrawImage(bitmap, 0, 0, (int)width, (int)height);

                //cleanup
                bitmap.Dispose();
            }

            _PrintPreviewDialog.PerformAutoScale();

            _CurrentPage++;
            if (_CurrentPage < _Document.DocumentPaginator.PageCount)
            {
                // Tells the PrintDocument to raise PrintPage again for the next page index.
                e.HasMorePages = true; //next page
            }
            else
            {
                e.HasMorePages = false;
                // Reset so that printing from the preview, or a new preview pass, begins again at
                // the first page.
                _CurrentPage = 0;
            }

            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        /// <summary>
        /// Gets the XPS format from Fixed report.
        /// </summary>
        /// <param name="xpsReport">The xps report.</param>
        /// <returns></returns>
        private XpsDocument GetXpsFormatFromFixedReport(FixedDocument xpsReport)
        {
            if (xpsReport == null)
            {
                return null;
            }

            // The file name has no extension. Two previews within the same second produce the same
            // path.
            _TempFileFullPath = Path.Combine(GetTempDirectoryName(), GetTempXpsName());
            XpsDocument xpsDocument = new XpsDocument(_TempFileFullPath, FileAccess.ReadWrite);
            if (xpsDocument != null)
            {
                XpsDocumentWriter xpsDocWriter = XpsDocument.CreateXpsDocumentWriter(xpsDocument);
                // Writes every page of the report through its paginator into the XPS package on
                // disk.
                if (xpsDocWriter != null)
                    xpsDocWriter.Write(xpsReport.DocumentPaginator);
            }

            return xpsDocument;
        }

        /// <summary>
        /// Get Temp Directory name from config manager
        /// </summary>
        /// <returns></returns>
        private string GetTempDirectoryName()
        {
            string tempDirName = Path.Combine(new string[] { _ConfigMan.DocumentsPath });
            DirectoryInfo dirInfo = new DirectoryInfo(tempDirName);
            // The temporary directory is the parent of the configured DocumentsPath, not that
            // folder itself; it is created if missing.
            tempDirName = dirInfo.Parent.FullName;
            if (!Directory.Exists(tempDirName))
                Directory.CreateDirectory(tempDirName);

            return tempDirName;
        }

        /// <summary>
        /// Gets tempoprary file name for XPS file
        /// </summary>
        /// <returns></returns>
        private string GetTempXpsName()
        {
            string tempDateTimeName;
            DateTime dateTimeNow = DateTime.UtcNow;
            dateTimeNow = dateTimeNow.ToLocalTime();
            // Local time in the invariant culture: four-digit year, month, day, a literal T, then
            // 24-hour hours, minutes and seconds.
            tempDateTimeName = dateTimeNow.ToString("yyyyMMddTHHmmss", CultureInfo.InvariantCulture);

            return ("_tempxps_" + tempDateTimeName).Trim();
        }

        /// <summary>
        /// Deletes temporary XPS file
        /// </summary>
        private void DeleteTemporaryFile()
        {
            try
            {
                // File.Exists returns false for a null path, so calling Dispose before any preview
                // deletes nothing.
                if (File.Exists(_TempFileFullPath))
                {
                    File.Delete(_TempFileFullPath);
                }
            }
            catch (Exception e)
            {
                // A failed delete is only logged and the temporary file stays on disk.
                _Logger?.LogException(e);
            }
        }

        /// <summary>
        /// Handle closing PrintPreview.  Clean up our objects.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PrintPreviewDialog_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
        {
            // Detaching first keeps this handler from running again for this dialog.
            _PrintPreviewDialog.FormClosing -= PrintPreviewDialog_FormClosing;

            if (_PrintPreviewDialog.Document != null)
            {
                _PrintPreviewDialog.Document.PrintPage -= Document_PrintPage;
                // The PrintDocument is disposed with its PrintPage handler removed, before the
                // dialog itself is disposed.
                _PrintPreviewDialog.Document.Dispose();
            }

            _PrintPreviewDialog.Dispose();
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // Deletes the temporary XPS file only; the dialog is released when it closes.
            DeleteTemporaryFile();
            GC.SuppressFinalize(this);
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }
        #endregion
    }
}
