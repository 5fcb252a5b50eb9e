/*
 * Sends one DSP invocation command whose first argument is the position of variableList in the
 * CustomListId property array, followed by the caller's values. It then sends the same command id
 * with no arguments. A name missing from that array sends -1. A null synchronizer throws.
 */
using System.Linq;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Algorithm.Dooku1
{
  public class BleDirectWriteHandler : BlackboardComponent
  {
    public void InvocationHandler(Channel channel, string variableList, System.Collections.Generic.IEnumerable<short> values)
    {
      var data = new System.Collections.Generic.List<short>();

      var customVariableLists = (string[]) Blackboard.Properties["CustomListId"].Value;
      data.Add((short)customVariableLists.ToList().IndexOf(variableList));
      data.AddRange(values);

      var commandId = (short) Blackboard.Properties["InvocationCommandId"].Value;
      var dspSynchronizer = Blackboard.Synchronizers.Values.FirstOrDefault(s => s is DspCommandSynchronizer);
      var commandData = data.ToArray();
      var dspCommand = new DspCommand(commandId, false, commandData);
      dspSynchronizer.Update( dspCommand, true );
      dspSynchronizer.Synchronize(channel, SynchronizationType.Incremental);

      // Replaces the pending command with an empty one.
      dspCommand = new DspCommand(commandId, false, new short[] { });
      dspSynchronizer.Update( dspCommand, true );
      dspSynchronizer.Synchronize(channel, SynchronizationType.Incremental);
    }
  }
}
