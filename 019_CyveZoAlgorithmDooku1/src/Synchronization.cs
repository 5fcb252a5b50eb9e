/*
 * Combines five boolean flags into one synchronization-enable result: it is true when any flag is
 * true and false only when all five are false.
 */
using CyveZo.Ratatosk.Product;

namespace CyveZo.Algorithm.Dooku1
{
    public class Synchronization : BlackboardComponent
    {
        /// <summary>
        /// The result is returned through the out parameter, which both branches assign; the method
        /// is static, so no instance is needed.
        /// </summary>
        public static void TransformationSynchronizationEnable(bool fineTuner_Synchronized, bool autoSteering_Synchronized, bool tsg_Synchronized, bool satisfy_SyncEnabled, bool bilcompEnable, out bool synchronizationEnable)
        {
            if(fineTuner_Synchronized || autoSteering_Synchronized || tsg_Synchronized || satisfy_SyncEnabled || bilcompEnable)
            {
                synchronizationEnable = true;
            }
            else
            {
                synchronizationEnable = false;
            }
        }
    }
}
