namespace CyveZo.Fuse2.Summary.Models;

/// <summary>
/// Type of the Cache Document
/// </summary>
public enum ReportGenerationType
{
    /// <summary>
    /// NA means the document is neither being previewed nor downloaded.
    /// </summary>
    NA,
    Previewing,
    Downloading
}
