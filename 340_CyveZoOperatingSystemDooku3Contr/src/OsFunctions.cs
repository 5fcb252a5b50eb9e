using System.Collections.ObjectModel;
using System.Linq;
using CyveZo.Ratatosk.NvramLayout;
using CyveZo.Ratatosk.Product;

namespace CyveZo.OperatingSystem.Dooku3.Controls
{
    internal class OsFunctions
    {
        public static bool DisplayLogTrace = false;

        public static ReadOnlyCollection<GattVariable> ReadOnlyGattStream(Blackboard blackboard)
        {
            FittingBlock fittingBlock = blackboard.StorageLayout.FittingBlock;
            GattDatabaseWithNoBackupItem transformedGattDb = blackboard.StorageLayout.LayoutItems["GattDatabase"] as GattDatabaseWithNoBackupItem;
            // Returns null when the layout has no GATT database item or no fitting block.
            if (transformedGattDb == null || fittingBlock == null)
                return null;
            // copy from fittingblock into layoutItem, since sync controller haven't parsed data yet and that's the only way to get hearingaidsetting
            fittingBlock.CopyDataInto(transformedGattDb);

            // decode into GattVariables
            GattVariableSynchronizer synchronizer = blackboard.Synchronizers.Values.OfType<GattVariableSynchronizer>().FirstOrDefault();
            if (synchronizer == null)
                return null;

            synchronizer.DecodeGattDB();

            return synchronizer.CreateAssembledItems();
        }
    }
}
