/*
 * Contract to check whether data needs migrating, then run the migration and report success as a
 * bool.
 */
using System.Threading.Tasks;

namespace DRANOZA.Web.Interfaces
{
    public interface IDatabaseMigrationHandler
    {
        Task<bool> ShouldMigrateAsync();
        Task<bool> MigrateDataAsync();
    }
}
