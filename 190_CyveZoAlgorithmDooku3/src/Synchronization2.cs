/*
 * Computes synchronizationEnable like the six-flag version, with a seventh condition: the selected
 * CROS/BiCROS text matches one of two CrosBiCrosType values. If any condition holds the flag is
 * true; otherwise it is false.
 */
using CyveZo.Ratatosk.Product;
using CyveZo.Algorithm.Core;

namespace CyveZo.Algorithm.Dooku3
{
    public class Synchronization2 : BlackboardComponent
    {

    [PropertyTransformation]
    public static void SetSynchronizationEnable(
      bool fineTuner_Synchronized, 
      bool autoSteering_Synchronized, 
      bool tsg_Synchronized, 
      bool satisfy_SyncEnabled, 
      bool bilcompEnable, 
      bool bilateralBeamformerActive, 
      string crosBiCrosSelected, 
      out bool synchronizationEnable)
    {
      // Exact, case-sensitive comparison with the text of two CrosBiCrosType values. Any other
      // text, including different casing, gives false, and a null string throws before any flag is
      // checked.
      bool crosBicrosSync = crosBiCrosSelected.Equals(CrosBiCrosType.CROS_BICROS.ToString()) ||
                            crosBiCrosSelected.Equals(CrosBiCrosType.CROS_BICROS_DIRECTIVE.ToString());

      if (fineTuner_Synchronized |
          autoSteering_Synchronized |
          tsg_Synchronized |
          satisfy_SyncEnabled |
          bilcompEnable|
          bilateralBeamformerActive|
          crosBicrosSync)
      {
        synchronizationEnable = true;
        return;
      }
      // Reached only when all seven conditions are false.
      synchronizationEnable = false;
    }
  
   }
}
