/*
 * Runs after the fitting block is read, copying its DFS calibration into a layout item and
 * publishing the converted calibration as DfsInitData. If copying or conversion throws, the
 * exception is discarded and DfsInitData is not set.
 */
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.NvramLayout;
using CyveZo.Ratatosk.Product;
using System;

namespace CyveZo.Algorithm.Dooku2
{
    public class DfsInitDataRuntime : BlackboardComponent
    {
        [RunAfter("FittingBlockHandler.ReadFittingBlock")]
        [Hidden]
        public void ReadMaximumStableGainData(Channel channel)
        {
            var dfsInitLayoutItem = Blackboard.LayoutItems.DfsLayoutItem();

            try
            {
                Blackboard.StorageLayout.FittingBlock.CopyDataInto(dfsInitLayoutItem);
                Blackboard.Properties.SetDfsInitData(dfsInitLayoutItem.GetDfsCalibration());
            }
            catch (Exception)
            {
            }
        }
    }
}
