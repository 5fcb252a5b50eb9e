/*
 * Runs after the fitting block has been read. It copies the fitting block's DFS data into a DFS
 * layout item, converts that item to a DfsCalibration and stores it as the DfsInitData property.
 * Any exception along the way is caught, and the method returns without rethrowing.
 */
using System;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Product;
using CyveZo.Ratatosk.NvramLayout;

namespace CyveZo.Algorithm.Dooku1
{
    public class DfsInitDataRuntime : BlackboardComponent
    {
        [RunAfter("FittingBlockHandler.ReadFittingBlock"), Hidden]
        public void ReadMaximumStableGainData(Channel channel)
        {
            DfsInitLayoutItem dfsLayoutItem = Blackboard.LayoutItems.DfsLayoutItem();
            try
            {
                Blackboard.StorageLayout.FittingBlock.CopyDataInto(dfsLayoutItem);
                Blackboard.Properties.SetDfsInitData(dfsLayoutItem.GetDfsCalibration());
            }
            catch (Exception)
            {
            }
        }
    }
}
