namespace DRANOZA.SQLiteManager.Core.Extensions;

public static class DatabasePathExtensions
{
    /// <summary>
    /// A new file name beside the database, for a copy that is moved over it once verified.
    /// </summary>
    public static string GetTempDatabaseName(this string dataSource)
    {
        string folder = Path.GetDirectoryName(Path.GetFullPath(dataSource));

        return Path.Combine(folder, $"{Path.GetFileNameWithoutExtension(dataSource)}.{Guid.NewGuid():N}.tmp");
    }
}
