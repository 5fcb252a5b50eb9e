/*
 * Replaces EnvironmentSynchronizer.DoSynchronization with one method for I2C and one for BLE; both
 * send the EnvironmentSync event with the environment id and the LoadPresetTimeOut property, so
 * the protocol attributes alone decide which one runs.
 */
using CyveZo.Ratatosk.Product;

namespace CyveZo.Ratatosk.Platforms.OperatingSystem.Dooku1
{
    public class ProgramSynchronizationHandler : BlackboardComponent
    {
        [Hidden]
        [Override("EnvironmentSynchronizer.DoSynchronization")]
        [Protocols(Protocols.I2C)]
        public void LegacySynchronizeEnvironment(Channel channel, short environmentId)
        {
            // The unboxing cast requires LoadPresetTimeOut to hold a short value.
            OsEventHandlerExt.ExecuteEventWithParameter(Blackboard.Commands, channel, OsEventHandler.Events.EnvironmentSync, environmentId, (short) Blackboard.Properties["LoadPresetTimeOut"].Value);
        }

        [Hidden]
        [Override("EnvironmentSynchronizer.DoSynchronization")]
        [Protocols(Protocols.Ble)]
        public void BleSynchronizeEnvironment(Channel channel, short environmentId)
        {
            OsEventHandlerExt.ExecuteEventWithParameter(Blackboard.Commands, channel, OsEventHandler.Events.EnvironmentSync, environmentId, (short)Blackboard.Properties["LoadPresetTimeOut"].Value);
        }
    }
}
