/*
 * Reduces five synchronization-related flags to a single enable flag, set when any one of them is
 * true.
 */
using CyveZo.Ratatosk.Product;
using CyveZo.Algorithm.Core;

namespace CyveZo.Algorithm.Dooku2
{
    public class Synchronization : BlackboardComponent
    {
        public static void SetSynchronizationEnable(bool fineTuner_Synchronized, bool autoSteering_Synchronized, bool tsg_Synchronized, bool satisfy_SyncEnabled, bool bilcompEnable, out bool synchronizationEnable)
        {
            // On bool parameters the non-short-circuit | gives the same result as ||, so the
            // output is false only when all five inputs are false.
            if ((fineTuner_Synchronized | autoSteering_Synchronized | tsg_Synchronized | satisfy_SyncEnabled) | bilcompEnable)
                synchronizationEnable = true;

            else
                synchronizationEnable = false;
        }
    }
}
