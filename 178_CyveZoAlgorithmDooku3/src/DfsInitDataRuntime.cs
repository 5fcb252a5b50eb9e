/*
 * Runs after FittingBlockHandler.ReadFittingBlock and copies the DFS layout item out of the
 * fitting block into DfsInitData. Any exception from the copy or the conversion is discarded, and
 * DfsInitData is then not set.
 */
using CyveZo.Ratatosk.Product;
using CyveZo.Algorithm.Core;
using CyveZo.Ratatosk;
using System;

namespace CyveZo.Algorithm.Dooku3
{
    public class DfsInitDataRuntime : BlackboardComponent
    {
        [RunAfter("FittingBlockHandler.ReadFittingBlock")]
        [Hidden]
        public void ReadMaximumStableGainData(Channel channel)
        {
            var layoutItem = Blackboard.LayoutItems.DfsLayoutItem();

            try
            {
                Blackboard.StorageLayout.FittingBlock.CopyDataInto(layoutItem);
                Blackboard.Properties.SetDfsInitData(layoutItem.GetDfsCalibration());
            }
            catch (Exception ) { }
        }
    }
}
