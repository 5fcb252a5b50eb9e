/*
 * Sends a one-shot invocation command whose payload starts with the position of variableList in
 * the CustomListId property array, followed by the given values. The command is pushed with an
 * incremental sync, then reset to an empty payload and synced again.
 */
using System.Collections.Generic;
using System.Linq;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Algorithm.Dooku3
{
    public class BleDirectWriteHandler : BlackboardComponent
    {
        public void InvocationHandler(Channel channel, string variableList, IEnumerable<short> values)
        {
            var valuesToSend = new List<short>();
            var customListId = (string[])Blackboard.Properties["CustomListId"].Value;

            // IndexOf gives -1 when the name is absent, and that -1 is sent as the list ID.
            valuesToSend.Add((short)customListId.ToList().IndexOf(variableList));

            valuesToSend.AddRange(values);

            var invocationCommandId = (short)Blackboard.Properties["InvocationCommandId"].Value;
            var synchronizer = Blackboard.Synchronizers.Values.FirstOrDefault(s => s is DspCommandSynchronizer);

            var valuesToSendArray = valuesToSend.ToArray();
            var dspInvocation = new DspCommand(invocationCommandId, false, valuesToSendArray);

            synchronizer.Update(dspInvocation, true);
            synchronizer.Synchronize(channel, SynchronizationType.Incremental);

            dspInvocation = new DspCommand(invocationCommandId, false, new short[0]);

            synchronizer.Update(dspInvocation, true);
            synchronizer.Synchronize(channel, SynchronizationType.Incremental);
        }
    }
}
