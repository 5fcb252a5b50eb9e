/*
 * Declares five configurable integer synchronization settings through attributes, and provides one
 * static transformation that turns synchronization on when any of seven feature flags asks for it.
 * The method reads only its arguments and writes only its out parameter, so it shares no state and
 * needs no call order.
 */
using CyveZo.Ratatosk.Product;

namespace CyveZo.Algorithm.Palpatine6
{
    [Property("Synchronization.LatencyThreshold", typeof(int), FromConfiguration = true, MaxValue = int.MaxValue, MinValue = int.MinValue, DefaultValue = 5000, IsVisibleOn = "", Description = "If since last good packet received the time is more than this value, it will start to use own value slowly. The Unit is in millisecond")]
    [Property("Synchronization.LatencySmoothTimeConstant", typeof(int), FromConfiguration = true, MaxValue = int.MaxValue, MinValue = 0, DefaultValue = 5000, IsVisibleOn = "", Description = "The time constant for smoothing latency from OS. 200 means in 200 ms, smoothed latency will increase to 90% of expected. The Unit is in millisecond")]
    [Property("Synchronization.SyncAlphaTimeConstant", typeof(int), FromConfiguration = true, MaxValue = int.MaxValue, MinValue = 0, DefaultValue = 763, IsVisibleOn = "", Description = "Define how fast will the alpha value used to synchronize the own and other will revert back to 0, same goes for when link recovers.The Unit is in millisecond")]
    [Property("Synchronization.LinkStatusUpdateInterval", typeof(int), FromConfiguration = true, MaxValue = int.MaxValue, MinValue = 10, DefaultValue = 104, IsVisibleOn = "", Description = "Define how much time the OS will update link status.The Unit is in millisecond")]
    [Property("Synchronization.LatencyShiftUp", typeof(int), FromConfiguration = true, MaxValue = 8, MinValue = 0, DefaultValue = 6, IsVisibleOn = "", Description = "Define how many bits the latency should be shifted up before smoothing")]
    public class Synchronization : BlackboardComponent
    {
        // The result is a logical OR of all seven inputs: if only bilateralCompression_Enable is
        // true, the output is still true.
        public static void TransformationSynchronizationEnable(bool fineTuner_Synchronized, bool autoSteering_Synchronized, bool tsg_AmplitudeModulationSynchronized, bool tsg_EnvironmentalSynchronized, bool tsg_NaturalSoundSynchronized, bool satisfy_SyncEnabled, bool bilateralCompression_Enable, out bool synchronization_Enable)
        {
            if (fineTuner_Synchronized || autoSteering_Synchronized || tsg_AmplitudeModulationSynchronized || tsg_EnvironmentalSynchronized || tsg_NaturalSoundSynchronized || satisfy_SyncEnabled || bilateralCompression_Enable)
            {
                synchronization_Enable = true;
            }
            else
            {
                // Reached only when all seven flags are false; C# requires the out parameter to be
                // assigned on this path too.
                synchronization_Enable = false;
            }
        }
    }
}
