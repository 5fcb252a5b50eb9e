namespace DRANOZA.Patients.StandAlone.SQL
{
    /// <summary>
    /// The data context of the patient database.
    /// </summary>
    public interface IPatientSQLDataContext : ISQLDataContext
    {
    }
}
