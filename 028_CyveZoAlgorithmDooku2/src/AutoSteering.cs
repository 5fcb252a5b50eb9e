/*
 * Turns an input mode string into three separate auto-steering settings, handing each lookup to
 * InputModeSetups. The static methods share no state and can be called in any order.
 */
using CyveZo.Ratatosk.Product;
using System.Runtime.CompilerServices;

namespace CyveZo.Algorithm.Dooku2
{
    public class AutoSteering : BlackboardComponent
    {


        // ***************************************************************

        #region AutoSteering

        // *** change the autosteering mode
        public static void ChangeAutoSteeringMode(string inputMode, out string autoSteering_Mode)
        {
            // The result comes back only through the out parameter and depends only on inputMode.
            autoSteering_Mode = InputModeSetups.GetAutoSteeringMode( inputMode );
        }

        // *** change the bilateral compression mode
        public static void ChangeBilateralCompressionMode( string inputMode, out bool bilcompEnable )
        {
            bilcompEnable = InputModeSetups.GetBilateralCompressionEnable( inputMode );
        }

        // *** change the marie mode
        public static void ChangeMaRieMode( string inputMode, out bool autoSteering_MarieEnable )
        {
            autoSteering_MarieEnable = InputModeSetups.GetMarieEnable( inputMode );
        }

        #endregion

    }
}
