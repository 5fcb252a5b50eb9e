/*
 * Base for connect workflow steps that need a BLE session device: the constructor rejects any
 * other device and sets Protocols to Ble, while subclasses build per-side actions with GetActions
 * and run them through ExecuteActions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Fitting;
using CyveZo.Ratatosk.Fitting.Workflows;

namespace CyveZo.Ratatosk.Fittingt.Workflows
{
    internal abstract class BleConnectWorkFlowItemBase : ConnectWorkFlowItem
    {
        protected readonly IBluetoothLowEnergyDevice BleDevice;

        protected BleConnectWorkFlowItemBase(FittingSession session) : base(session)
        {
            BleDevice = session.CommunicationDevice as IBluetoothLowEnergyDevice;
            if (BleDevice == null)
            {
                throw new ArgumentException("Communication device must be BLE wireless");
            }
            Protocols = Protocols.Ble;
        }

        protected virtual void ExecuteActions(IEnumerable<Action> actions, bool parallel)
        {
            // A limit of -1 lets both sides run at once, 1 runs them one at a time;
            // Parallel.Invoke returns only after every action finishes.
            Parallel.Invoke(new ParallelOptions { MaxDegreeOfParallelism = parallel ? -1 : 1 }, actions.ToArray());
        }

        protected virtual IEnumerable<Action> GetActions(Predicate<Side> shouldExecute, Action<Side> action)
        {
            // Right is yielded before Left, and a side is skipped when the predicate rejects it.
            if (shouldExecute(Side.Right))
            {
                yield return new Action(() => action(Side.Right));
            }
            if (shouldExecute(Side.Left))
            {
                yield return new Action(() => action(Side.Left));
            }
        }
    }
}
