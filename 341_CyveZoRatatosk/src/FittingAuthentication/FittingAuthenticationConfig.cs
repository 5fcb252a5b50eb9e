
/*
 * Builds microphone settings from two boolean entries in the CyveZo.Ratatosk.Communication
 * configuration section, passing false as each fallback, and derives the monitor flag from them.
 */
namespace CyveZo.Ratatosk.FittingAuthentication
{
    public class FittingAuthenticationConfig 
    {
		internal static FittingAuthenticationConfig CreateFromConfig()
		{
			var disableMic = RatatoskConfiguration.TryGetSetting<bool>("CyveZo.Ratatosk.Communication", "DisableMic", false);
			var enableMicTestHook = RatatoskConfiguration.TryGetSetting<bool>("CyveZo.Ratatosk.Communication", "EnableMicTestHook", false);
		    return new FittingAuthenticationConfig
		    {
		        DisableMic = disableMic,
		        EnableMicTestHook = enableMicTestHook,
				EnableMicMonitor = !disableMic
			};
		}

		/// <summary>
		/// Set to the inverse of DisableMic, so turning the microphone off also turns monitoring
		/// off.
		/// </summary>
		public bool EnableMicMonitor { get; set; }
		public bool EnableMicTestHook { get; set; }
		public bool DisableMic { get; set; }        
    }
}
