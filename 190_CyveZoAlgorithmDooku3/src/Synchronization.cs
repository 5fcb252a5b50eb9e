/*
 * Derives one output flag, synchronizationEnable, which is true when any of six input flags is
 * true and false only when all six are false.
 */
using CyveZo.Ratatosk.Product;
using CyveZo.Algorithm.Core;

namespace CyveZo.Algorithm.Dooku3
{
    public class Synchronization : BlackboardComponent
    {


    [PropertyTransformation]
    public static void SetSynchronizationEnable(bool fineTuner_Synchronized, bool autoSteering_Synchronized, bool tsg_Synchronized, bool satisfy_SyncEnabled, bool bilcompEnable, bool bilateralBeamformerActive, out bool synchronizationEnable)
    {
      // The non-short-circuit | evaluates every flag, but for plain bools the result equals ||;
      // e.g. only bilcompEnable true still gives true.
      if (fineTuner_Synchronized | autoSteering_Synchronized | tsg_Synchronized | satisfy_SyncEnabled | bilcompEnable | bilateralBeamformerActive)
      {
        synchronizationEnable = true;
        return;
      }
      synchronizationEnable = false;
    }

  
   }



}
