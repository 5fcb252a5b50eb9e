/*
 * Exposes the standalone data provider's migration check and migration run. Both calls pass
 * straight through, so their results and failures come from ISADataProvider.
 */
using DRANOZA.Web.Interfaces;
using CyveZo.Fuse2.IStandAloneDataProvider;
using System.Threading.Tasks;

namespace DRANOZA.Web.RCLImplementations;

public class DatabaseMigrationHandler : IDatabaseMigrationHandler
{
    private readonly ISADataProvider _SADataProvider;
    
    public DatabaseMigrationHandler(ISADataProvider saDataProvider)
    {
        _SADataProvider = saDataProvider;
    }

    public Task<bool> MigrateDataAsync()
    {
        return _SADataProvider.MigrateDataAsync();
    }

    public Task<bool> ShouldMigrateAsync()
    {
        return _SADataProvider.ShouldMigrateAsync();
    }
}
