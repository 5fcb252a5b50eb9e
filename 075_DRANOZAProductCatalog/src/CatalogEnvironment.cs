/*
 * Holds one process-wide base URL string that any code can read or reassign.
 */
namespace DRANOZA.ProductCatalog;

public static class CatalogEnvironment
{
    #region Variables (static)

    /// <summary>
    /// Defaults to an empty string rather than null, and assignments are not validated.
    /// </summary>
    public static string BaseUrl { get; set; } = string.Empty;

    #endregion
}
