/*
 * Converts a WPF FixedDocument to XPS bytes and spools those bytes to the local PDF printer queue,
 * which writes them to a PDF file. Run shows a save dialog through the dispatcher and then prints
 * to the chosen file. SaveXpsToPdf prints straight to a given path on a pool thread. Failures in
 * the queue lookup, the spooler calls and the dialog path are logged rather than thrown.
 */
using System;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Printing;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Documents;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using CyveZo.Fuse2.UICommon.Interfaces;
using CyveZo.Fuse3.Dispatch.Interfaces;
using CyveZo.Fuse3.Native;
using CyveZo.Fuse3.Native.Common;
using CyveZo.XPlatform.Logging.Interfaces;

namespace CyveZo.Fuse2.Summary.Support
{
	public class XpsToPdfRunner : IXpsToPdfService
	{
		private readonly IDispatcher _Dispatcher;
		private readonly ILogger _Logger;

		/// <summary>
		/// The queue is matched by its driver name, not by its queue name.
		/// </summary>
		private const string PdfPrinterDriveName = "Microsoft Print To PDF";
        
		public XpsToPdfRunner(IDispatcher dispatcher, ILogger logger)
		{
			_Dispatcher = dispatcher;
			_Logger = logger;
		}
		
        /// <summary>
        /// Static access to the same conversion; returns null for a null document or when writing
        /// fails.
        /// </summary>
        public static byte[] GetFixedDocumentToXpsBytes(FixedDocument xpsReport, ILogger logger)
		{
			return FixedDocumentToXps(xpsReport,logger);
		}
		
		public byte[] FixedDocumentToXpsBytes(FixedDocument xpsReport, ILogger logger) 
		{
			return FixedDocumentToXps(xpsReport,logger);
		}

        /// <summary>
        /// No dialog is shown; the task completes once the spooling attempt returns, and spooling
        /// failures are only logged.
        /// </summary>
        public Task SaveXpsToPdf(byte[] xpsBytes, string outputFilePath, string documentTitle)
        {
            return Task.Run(() => PrintXpsToPdfFile(xpsBytes, outputFilePath, documentTitle));
        }

		private static byte[] FixedDocumentToXps(FixedDocument xpsReport, ILogger logger)
		{
			byte[] bytes = null;
			if (xpsReport != null)
			{
				MemoryStream stream = null;
				try
				{
					stream = new MemoryStream();
					// The XpsDocument and package are closed before ToArray, so the whole package
					// has been written into the stream when it is copied.
					Package package = Package.Open(stream, FileMode.Create);
					if (package != null)
					{
						var xpsDocument = new XpsDocument(package);
						if (xpsDocument != null)
						{
							XpsDocumentWriter xpsWriter = XpsDocument.CreateXpsDocumentWriter(xpsDocument);
							xpsWriter.Write(xpsReport.DocumentPaginator);
						}
						xpsDocument?.Close();
						package?.Close();
					}
					bytes = stream.ToArray();
				}
				catch (Exception ex)
				{
					// On an exception, bytes stays null and null is returned.
					logger?.LogException(ex);
				}
				stream?.Dispose();
			}
			return bytes;
		}

		/// <summary>
		/// Resolves to the directory of the chosen file, or an empty string when the dialog is
		/// cancelled or fails.
		/// </summary>
		public async Task<string> Run(byte[] bytes, Action<Microsoft.Win32.SaveFileDialog> action)
		{
			return await Task.Run<string>(()=> SaveReportAsPdfFile(bytes,action));
		}

		private async Task<string> SaveReportAsPdfFile(byte[] bytes, Action<Microsoft.Win32.SaveFileDialog> action)
		{
			string savePath = string.Empty;
			Microsoft.Win32.SaveFileDialog saveFileDialog;
			bool shouldSave;

			try
			{
				saveFileDialog = null;
				shouldSave = false;

				// This method runs on a pool thread, so creating and showing the dialog is handed
				// to the dispatcher. The choice comes back through the captured saveFileDialog and
				// shouldSave.
				await _Dispatcher.BeginInvoke(new Action(() =>
				{
					saveFileDialog = new Microsoft.Win32.SaveFileDialog()
					{
						RestoreDirectory = true, 
						Filter = "PDF (*.pdf)|*.pdf", 
						DefaultExt = "pdf"
					};

					// Lets the caller adjust the dialog, for example its file name or title,
					// before it is shown.
					action?.Invoke(saveFileDialog);

					shouldSave = saveFileDialog.ShowDialog(System.Windows.Application.Current.MainWindow) == true;
				}));

				if (shouldSave)
				{
					var file = new FileInfo(saveFileDialog.FileName);
					savePath = file.DirectoryName;
					// The dialog's Title becomes the document name of the print job.
					this.PrintXpsToPdfFile(bytes, saveFileDialog.FileName, saveFileDialog.Title);
				}
			}
			catch (Exception exception)
			{
				_Logger?.LogException(exception);
			}
            
			return savePath;
		}

		private void PrintXpsToPdfFile(byte[] bytes, string outputFilePath, string documentTitle)
		{
			// A null queue means no PDF-capable printer, and then nothing is written.
			PrintQueue pdfPrintQueue = this.GetMicrosoftPdfPrintQueue();

			if (pdfPrintQueue != null && pdfPrintQueue.IsXpsDevice)
			{
				// WritePrinter takes a pointer, so the bytes are copied to unmanaged memory, which
				// is freed right after spooling.
				IntPtr pBytes = Marshal.AllocCoTaskMem(bytes.Length);
				Marshal.Copy(bytes, 0, pBytes, bytes.Length);
				
				// RAW hands the XPS bytes to the driver unchanged, and pOutputFile names the file
				// the driver writes to.
				DOCINFOA doc = new DOCINFOA()
				{
					pDocName = documentTitle,
					pOutputFile = outputFilePath,
					pDataType = "RAW",
				};
				
				int errorCode = this.SendBytesToPrinter(pdfPrintQueue.Name, pBytes, bytes.Length, doc, out int jobId);
				
				Marshal.FreeCoTaskMem(pBytes);
				
				bool error = false;
				// errorCode holds a Win32 error from a spooler step, and any nonzero value means
				// spooling failed.
				if (errorCode > 0)
				{
					this._Logger?.Log("Sending Bytes to Printer Failed", Category.Exception);
				}
				else
				{
					try
					{
						// Only a job reported in error counts as a failure; if the job cannot be
						// read, the catch logs success.
						PrintSystemJobInfo jobInfo = pdfPrintQueue.GetJob(jobId);
						if (jobInfo.IsInError)
						{
							this._Logger?.Log("Print to PDF Failed", Category.Exception);
							error = true;
							jobInfo.Cancel();
						}
					}
					catch
					{
						this._Logger?.Log("Print to PDF Succeeded", Category.Info);
					}
					finally
					{
						pdfPrintQueue.Dispose();
					}
				}

				// Either failure deletes any partial output file; deletion errors are logged.
				if (errorCode > 0 | error)
				{
					try
					{
						if (File.Exists(outputFilePath))
						{
							File.Delete(outputFilePath);
						}
					}
					catch (Exception e)
					{
						this._Logger?.LogException(e);
					}
				}
			}
		}

		/// <summary>
		/// Searches only local queues; returns null, after logging, when no queue uses the PDF
		/// driver or the queue is not an XPS device.
		/// </summary>
		private PrintQueue GetMicrosoftPdfPrintQueue()
		{
			PrintQueue pdfPrintQueue = null;
			try
			{
				// Only the server is disposed here; the found queue outlives it and is returned to
				// the caller.
				using (var firstPrintServer = new PrintServer())
				{
					EnumeratedPrintQueueTypes[] queueType =
					{
						EnumeratedPrintQueueTypes.Local
					};

					var queues = firstPrintServer.GetPrintQueues(queueType);
					pdfPrintQueue = queues.FirstOrDefault(lq => lq.QueueDriver.Name == PdfPrinterDriveName);
				}

				if (pdfPrintQueue == null)
				{
					this._Logger?.Log($"Could not find printer with driver name: {PdfPrinterDriveName}", Category.Exception);
				}
				else if (!pdfPrintQueue.IsXpsDevice)
				{
					this._Logger?.Log("PrintQueue \'" + pdfPrintQueue.Name + "\' does not understand XPS page description language.", Category.Exception);
					pdfPrintQueue.Dispose();
					pdfPrintQueue = null;
				}
			}
			catch (Exception e)
			{
				this._Logger?.LogException(e);
			}

			return pdfPrintQueue;
		}

		/// <summary>
		/// see https://learn.microsoft.com/en-us/troubleshoot/developer/visualstudio/csharp/language-compilers/printdocument-class
		/// </summary>
		private int SendBytesToPrinter(string szPrinterName, IntPtr pBytes, Int32 dwCount, DOCINFOA documentInfo, out int jobId)
		{
			// Calls OpenPrinter, StartDocPrinter (level 1, whose positive return is the job id),
			// StartPagePrinter, WritePrinter, EndPagePrinter, EndDocPrinter and ClosePrinter.
			// Returns 0 on success or the last Win32 error of a failed step. Example: WritePrinter
			// fails with code 5 and ClosePrinter succeeds, so 5 is returned; if ClosePrinter fails
			// too, its code replaces it.
			int errorCode = 0;
			jobId = -1;

			if (NativeMethods.OpenPrinter(szPrinterName.Normalize(), out var hPrinter, IntPtr.Zero))
			{
				jobId = NativeMethods.StartDocPrinter(hPrinter, 1, documentInfo);
				if (jobId > 0)
				{
					if (NativeMethods.StartPagePrinter(hPrinter))
					{
						int bytesWritten;
						if (NativeMethods.WritePrinter(hPrinter, pBytes, dwCount, out bytesWritten))
						{
							if (!NativeMethods.EndPagePrinter(hPrinter))
							{
								errorCode = Marshal.GetLastWin32Error();
								_Logger?.Log($"EndPagePrinter Error Code {errorCode}", Category.Exception);
							}
						}
						else
						{
							errorCode = Marshal.GetLastWin32Error();
							_Logger?.Log($"WritePrinter Error Code {errorCode}", Category.Exception);
						}
					}
					else
					{
						errorCode = Marshal.GetLastWin32Error();
						_Logger?.Log($"StartPagePrinter Error Code {errorCode}", Category.Exception);
					}

					// Runs whenever a document was started, even after a page step failed; its
					// result is not checked.
					NativeMethods.EndDocPrinter(hPrinter);
				}
				else
				{
					errorCode = Marshal.GetLastWin32Error();
					_Logger?.Log($"StartDocPrinter JobId {jobId} Error Code {errorCode}", Category.Exception);
				}

				if (!NativeMethods.ClosePrinter(hPrinter))
				{
					errorCode = Marshal.GetLastWin32Error();
					_Logger?.Log($"ClosePrinter Error Code {errorCode}", Category.Exception);
				}
			}
			else
			{
				errorCode = Marshal.GetLastWin32Error();
				_Logger?.Log($"OpenPrinter Error Code {errorCode}", Category.Exception);
			}

			return errorCode;
		}
	}
}
