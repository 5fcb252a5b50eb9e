/*
 * Turns a WPF FixedDocument into XPS package bytes, then sends those bytes to the local print
 * queue whose driver name matches PdfPrinterDriveName. The DOCINFO output file is set so the
 * driver writes to a chosen path. Run shows a save-file dialog through the injected dispatcher and
 * prints to the picked file; SaveXpsToPdf prints straight to a given path, and both do the work
 * inside Task.Run. Native spooler calls in SendBytesToPrinter perform the send. A nonzero Win32
 * error from them, or a job found in error, makes PrintXpsToPdfFile delete the output file.
 */
using System;
using System.Collections.Concurrent;
using System.Drawing.Printing;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Printing;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using Microsoft.Win32;
using CyveZo.Fuse3.Dispatch.Interfaces;
using CyveZo.Fuse3.Native;
using CyveZo.Fuse3.Native.Common;
using CyveZo.XPlatform.Logging.Interfaces;
using PrintQueue = System.Printing.PrintQueue;

namespace CyveZo.Fuse2.Summary.Support;

public class XpsToPdfRunner
{
    private readonly IDispatcher _Dispatcher;
    private readonly ILogger _Logger;

    /// <summary>
    /// Matched with == against each local queue's driver name, so the comparison is exact and
    /// case-sensitive.
    /// </summary>
    private const string PdfPrinterDriveName = "Microsoft Print To PDF";

    public XpsToPdfRunner(IDispatcher dispatcher, ILogger logger)
    {
        _Dispatcher = dispatcher;
        _Logger = logger;
    }

    /// <summary>
    /// Static, so it needs no instance. Returns null for a null document or when any step throws;
    /// the exception is then logged if a logger was given.
    /// </summary>
    public static byte[] FixedDocumentToXpsBytes(FixedDocument xpsReport, ILogger logger)
    {
        byte[] result = null;
        if (xpsReport != null)
        {
            MemoryStream mOutputStream = null;
            try
            {
                mOutputStream = new MemoryStream();
                var package = Package.Open(mOutputStream, FileMode.Create);
                if (package != null)
                {
                    var xpsDocument = new XpsDocument(package);
                    var writer = XpsDocument.CreateXpsDocumentWriter(xpsDocument);
                    writer.Write(xpsReport.DocumentPaginator);
                    // Both closes must happen before ToArray, because the package writes its parts
                    // into the memory stream when it is closed.
                    xpsDocument?.Close();
                    package?.Close();
                }

                // Also reached when Package.Open returns null, which gives an empty array rather
                // than null.
                result = mOutputStream.ToArray();
            }
            catch (Exception exception)
            {
                logger?.LogException(exception);
            }

            mOutputStream?.Dispose();
        }

        return result;
    }

    /// <summary>
    /// Prints to a caller-chosen path with no dialog. The task faults if PrintXpsToPdfFile throws,
    /// for example on null bytes once a queue is found.
    /// </summary>
    public Task SaveXpsToPdf(byte[] xpsBytes, string outputFilePath, string documentTitle)
    {
        return Task.Run((() => { PrintXpsToPdfFile(xpsBytes, outputFilePath, documentTitle); }));
    }

    public Task<string> Run(byte[] bytes, Action<SaveFileDialog> action) => Task.Run(() => SaveReportAsPdfFile(bytes, action));

    private async Task<string> SaveReportAsPdfFile(byte[] bytes, Action<SaveFileDialog> action)
    {
        // Stays empty when the user cancels or an exception is caught, so an empty result means
        // nothing was saved.
        string savePath = string.Empty;
        try
        {
            SaveFileDialog saveFileDialog = null;
            var shouldSave = false;

            // The dialog is built and shown inside the dispatcher call. saveFileDialog and
            // shouldSave are captured by the lambda and read after the await.
            await _Dispatcher.BeginInvoke((() =>
            {
                var dialog = new SaveFileDialog
                {
                    RestoreDirectory = true,
                    Filter = "PDF (*.pdf)|*.pdf",
                    DefaultExt = "pdf"
                };

                saveFileDialog = dialog;

                action?.Invoke(saveFileDialog);

                // ShowDialog returns a nullable bool, so only an explicit true counts as
                // confirmation; false or null leave shouldSave false.
                shouldSave = saveFileDialog.ShowDialog(Application.Current.MainWindow) == true;
            }));

            if (shouldSave)
            {
                var fileInfo = new FileInfo(saveFileDialog.FileName);
                // Only the folder is returned, so choosing Reports\a.pdf yields Reports. The full
                // file name and the dialog Title go to the print job.
                savePath = fileInfo.DirectoryName;
                PrintXpsToPdfFile(bytes, saveFileDialog.FileName, saveFileDialog.Title);
            }
        }
        catch (Exception exception)
        {
            _Logger?.LogException(exception);
        }

        return savePath;
    }

    /// <summary>
    /// Does nothing when no usable queue is found, because GetMicrosoftPdfPrintQueue has already
    /// logged the reason.
    /// </summary>
    private void PrintXpsToPdfFile(byte[] bytes, string outputFilePath, string documentTitle)
    {
        var queue = GetMicrosoftPdfPrintQueue();
        if (queue != null && queue.IsXpsDevice)
        {
            // WritePrinter takes a raw pointer, so the bytes are copied into unmanaged memory and
            // freed once SendBytesToPrinter returns.
            IntPtr p = Marshal.AllocCoTaskMem(bytes.Length);
            Marshal.Copy(bytes, 0, p, bytes.Length);
            // pOutputFile sends the driver's output to the target path, and the RAW datatype
            // passes the XPS bytes to the queue unconverted.
            var documentInfo = new DOCINFOA
            {
                pDocName = documentTitle,
                pOutputFile = outputFilePath,
                pDataType = "RAW"
            };
            var jobResult = SendBytesToPrinter(queue.Name, p, bytes.Length, documentInfo, out int jobId);
            Marshal.FreeCoTaskMem(p);

            bool cancelled = false;
            // A positive value is the last Win32 error recorded by SendBytesToPrinter; zero means
            // every checked spooler call succeeded.
            if (jobResult > 0)
            {
                _Logger?.Log("Sending Bytes to Printer Failed", Category.Error);
            }
            else
            {
                try
                {
                    // An in-error job is cancelled and flagged so its file is removed below. A
                    // throw from GetJob is logged as success.
                    var job = queue.GetJob(jobId);
                    if (job.IsInError)
                    {
                        _Logger?.Log("Print to PDF Failed", Category.Error);
                        cancelled = true;
                        job.Cancel();
                    }
                }
                catch
                {
                    _Logger?.Log("Print to PDF Succeeded", Category.Information);
                }
                finally
                {
                    queue.Dispose();
                }
            }

            // The non-short-circuit | evaluates both operands. Either a spooler error or a
            // cancelled job deletes any file at the output path, and a failed delete is only
            // logged.
            if (jobResult > 0 | cancelled)
            {
                try
                {
                    if (File.Exists(outputFilePath))
                    {
                        File.Delete(outputFilePath);
                    }
                }
                catch (Exception exception)
                {
                    _Logger?.LogException(exception);
                }
            }
        }
    }

    /// <summary>
    /// Returns a local queue only when its driver name matches and it is an XPS device; otherwise
    /// it logs why and returns null. The queue is used after the PrintServer is disposed.
    /// </summary>
    private PrintQueue GetMicrosoftPdfPrintQueue()
    {
        PrintQueue result = null;

        try
        {
            using (var server = new PrintServer())
            {
                var queues = new EnumeratedPrintQueueTypes[] { EnumeratedPrintQueueTypes.Local };
                // If several local queues share the driver name, the first one enumerated wins.
                result = server.GetPrintQueues(queues).FirstOrDefault(lq => lq.QueueDriver.Name == PdfPrinterDriveName);
            }

            if (result is null)
            {
                _Logger?.Log($"Could not find printer with driver name: {PdfPrinterDriveName}", Category.Error);
            }
            else if (!result.IsXpsDevice)
            {
                var queueName = result.Name;
                // A matching queue that cannot take XPS is disposed here, since null is returned
                // in its place.
                result?.Dispose();
                result = null;

                _Logger?.Log($"PrintQueue '{queueName}' does not understand XPS page description language.",
                    Category.Error);
            }
        }
        catch (Exception exception)
        {
            _Logger?.LogException(exception);
        }

        return result;
    }

    /// <summary>
    /// Runs one spooler job for the given buffer and returns 0 only when every checked call
    /// succeeds. Otherwise it returns the last Win32 error seen, so a later ClosePrinter failure
    /// replaces an earlier code. jobId stays -1 only when OpenPrinter fails.
    /// </summary>
    private int SendBytesToPrinter(string szPrinterName, IntPtr pBytes, int dwCount, DOCINFOA documentInfo, out int jobId)
    {
        int win32Error = 0;
        jobId = -1;


        nint hPrinter;
        // Normalize applies Unicode normalization form C to the queue name before it is looked up.
        if (NativeMethods.OpenPrinter(szPrinterName.Normalize(), out hPrinter, IntPtr.Zero))
        {
            // Level 1 means documentInfo is read as a DOC_INFO_1 structure. A non-positive return
            // counts as failure.
            jobId = NativeMethods.StartDocPrinter(hPrinter, 1, documentInfo);
            if (jobId > 0)
            {
                if (NativeMethods.StartPagePrinter(hPrinter))
                {
                    if (NativeMethods.WritePrinter(hPrinter, pBytes, dwCount, out int written))
                    {
                        if (!NativeMethods.EndPagePrinter(hPrinter))
                        {
                            win32Error = Marshal.GetLastWin32Error();
                            _Logger?.Log($"EndPagePrinter Error Code {win32Error}", Category.Error);
                        }
                    }
                    else
                    {
                        win32Error = Marshal.GetLastWin32Error();
                        _Logger?.Log($"WritePrinter Error Code {win32Error}", Category.Error);
                    }
                }
                else
                {
                    win32Error = Marshal.GetLastWin32Error();
                    _Logger?.Log($"StartPagePrinter Error Code {win32Error}", Category.Error);
                }

                // Runs whenever StartDocPrinter succeeded, even after a page-level failure, so the
                // started job is always ended.
                NativeMethods.EndDocPrinter(hPrinter);
            }
            else
            {
                win32Error = Marshal.GetLastWin32Error();
                _Logger?.Log($"StartDocPrinter JobId {jobId} Error Code {win32Error}", Category.Error);
            }

            if (!NativeMethods.ClosePrinter(hPrinter))
            {
                win32Error = Marshal.GetLastWin32Error();
                _Logger?.Log($"ClosePrinter Error Code {win32Error}", Category.Error);
            }
        }
        else
        {
            win32Error = Marshal.GetLastWin32Error();
            _Logger?.Log($"OpenPrinter Error Code {win32Error}", Category.Error);
        }
        return win32Error;
    }
}
