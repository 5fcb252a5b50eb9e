using System.Data.SqlServerCe;

namespace CyveZo.Fuse.StandaloneDomain.Data
{
    /// <summary>
    /// The chain runs 1.0 to 2.2 first, then 1.1 to 1.2; each link decides from the stored version.
    /// </summary>
    internal class StandaloneUpgradeManager
    {
        private StandaloneUpgradeBase _Chain;

        public StandaloneUpgradeManager()
        {
            _Chain = new StandaloneUpgradeFuse22();
            _Chain.Next = new SAUpgradeTo1_2();
        }

        public bool Upgrade(SqlCeConnection connection)
        {
            return _Chain.PerformUpgrade(connection);
        }
    }
}
