using System.Threading.Tasks;

namespace CyveZo.Fuse2.IStandAloneDataProvider
{
    public interface ISADataProvider
    {
        Task<bool> ShouldMigrateAsync();

        Task<bool> MigrateDataAsync();

        IPatientRepository PatientRepository { get; }

        ISessionRepository SessionRepository { get; }

        IAudiogramRepository AudiogramRepository { get; }

        IStandaloneSQLDataContext StandaloneSQLDataContext { get; }
    }
}
