using System.Threading.Tasks;

namespace CyveZo.Fuse2.IStandAloneDataProvider
{
    public interface ISADataProvider
    {
        Task<bool> ShouldMigrateAsync();

        Task<bool> MigrateDataAsync();
    }
}
