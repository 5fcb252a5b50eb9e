/*
 * Declares a delegate type for a handler that takes three integer inputs.
 */
namespace MitaRo
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// ComVisible(false) hides this delegate from COM clients.
    /// </summary>
    [ComVisible(false)]
    public delegate void _IUploadEvents_OnUploadProgressEventHandler([In] int nBytes, [In] int nPercent, [In] int TotalBytes);
}
