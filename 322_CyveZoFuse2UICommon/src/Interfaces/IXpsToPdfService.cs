using System;
using System.Threading.Tasks;
using System.Windows.Documents;
using Microsoft.Win32;
using CyveZo.XPlatform.Logging.Interfaces;

namespace CyveZo.Fuse2.UICommon.Interfaces;

/// <summary>
/// Provides methods to export XPS documents and save them as PDF files.
/// </summary>
public interface IXpsToPdfService
{
    /// <summary>
    /// Saves the specified XPS document as a PDF file at the given output path.
    /// </summary>
    /// <param name="xpsBytes">The byte content of the XPS document to be converted and saved as PDF.</param>
    /// <param name="outputFilePath">The full file path where the generated PDF will be saved.</param>
    /// <param name="documentTitle">The title to use for the document.</param>
    /// <returns>A task that represents the asynchronous operation.</returns>
    Task SaveXpsToPdf(byte[] xpsBytes, string outputFilePath, string documentTitle);

    /// <summary>
    /// The caller supplies the logger, so messages from this conversion go to whatever log that
    /// caller uses.
    /// </summary>
    byte[] FixedDocumentToXpsBytes(FixedDocument xpsReport, ILogger logger);

    /// <summary>
    /// The action receives the SaveFileDialog, so a caller can set its options before the bytes are
    /// handled. The returned string carries no meaning defined by this contract.
    /// </summary>
    Task<string> Run(byte[] bytes, Action<SaveFileDialog> action);

}
