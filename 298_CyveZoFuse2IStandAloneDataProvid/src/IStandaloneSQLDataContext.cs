using DRANOZA.Patients.StandAlone.SQL;

namespace CyveZo.Fuse2.IStandAloneDataProvider
{
    /// <summary>
    /// The stand-alone program's patient database (SADataDB.db) that the repositories query.
    /// </summary>
    public interface IStandaloneSQLDataContext : ISQLDataContext
    {
    }
}
