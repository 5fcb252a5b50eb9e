/*
 * Sends a custom write to the DSP as one DspCommand whose payload is a list index followed by
 * caller values, then sends the same command id with an empty payload.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Product;

// ReSharper disable once CheckNamespace
namespace CyveZo.Algorithm.Dooku2
{
    [SuppressMessage("ReSharper", "UnusedMember.Global", Justification = "This class extends another class that implements an interface.")]
    [SuppressMessage("ReSharper", "EmptyConstructor", Justification = "This class serves as template and ease of reading, and extension of this class should be provided with a constructor.")]
    public class BleDirectWriteHandler : BlackboardComponent
    {
        public void InvocationHandler(Channel channel, string variableList, IEnumerable<short> values)
        {
            var customWriteCommandList = new List<short>();
            var customWriteCommandIdArray = (string[])Blackboard.Properties["CustomListId"].Value;
            // The first payload word is the position of variableList in the CustomListId property
            // array, or -1 when it is not there; values follow in order.
            customWriteCommandList.Add((short)customWriteCommandIdArray.ToList().IndexOf(variableList));
            customWriteCommandList.AddRange(values);
            var customWriteCommandId = (short)Blackboard.Properties["InvocationCommandId"].Value;

            var synchronizer = Blackboard.Synchronizers.Values.FirstOrDefault(s => s is DspCommandSynchronizer);
            var customWriteArray = customWriteCommandList.ToArray();
            var command = new DspCommand(customWriteCommandId, false, customWriteArray);
            synchronizer.Update(command, true);
            synchronizer.Synchronize(channel, SynchronizationType.Incremental);

            // Writing and then sending an empty payload follows the same pattern the read handler
            // uses to clear its request.
            command = new DspCommand(customWriteCommandId, false, new short[0]); // Reset message
            synchronizer.Update(command, true);
            synchronizer.Synchronize(channel, SynchronizationType.Incremental);
        }
    }
}
