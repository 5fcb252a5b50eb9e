/*
 * Reads DFS initialization data from the fitting block into a standard layout item and a telecoil
 * layout item, then copies their fields into Blackboard properties. ReadMaximumStableGainData is
 * set to run after FittingBlockHandler.ReadFittingBlock. It fetches both layout items, copies
 * fitting-block data into them, and calls UpdateProperties to copy the values out. AFGC
 * reference-gain and BetaMin properties are filled from the same standard item.
 */
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.NvramLayout;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Algorithm.Palpatine6
{
    public class DfsInitDataRuntime : BlackboardComponent
    {

        /// <summary>
        /// Both items get the current SampleRate before any field is read from them; the unboxing
        /// cast throws if that property does not hold an int.
        /// </summary>
        private void UpdateProperties(DfsInitLayoutItem Dfs, TeleCoilDfsInitLayoutItem tcDfs)
        {
            Dfs.SampleRate = (int)Blackboard.Properties["SampleRate"].Value;
            tcDfs.SampleRate = (int)Blackboard.Properties["SampleRate"].Value;
            Blackboard.Properties[DfsInitProp.DfsInitData.Bandwidth].Value = Dfs.Bandwidth;
            Blackboard.Properties[DfsInitProp.DfsInitData.DfsType].Value = Dfs.Mode;
            Blackboard.Properties[DfsInitProp.DfsInitData.ACoefficients].Value = Dfs.ACoefficients;
            Blackboard.Properties[DfsInitProp.DfsInitData.BCoefficients].Value = Dfs.BCoefficients;
            Blackboard.Properties[DfsInitProp.DfsInitData.BulkDelays].Value = Dfs.BulkDelays;
            Blackboard.Properties[DfsInitProp.DfsInitData.BScale].Value = Dfs.BScale;
            Blackboard.Properties[DfsInitProp.DfsInitData.MaximumStableGainOmni].Value = Dfs.MaximumStableGainOmni;
            // DfsType was set from Dfs.Mode just above, so this compares that mode's text. Only
            // the combined omni-and-dual type publishes the dual gain and C coefficients; any
            // other type sets the dual gain to null and leaves C coefficients untouched.
            if (Blackboard.Properties[DfsInitProp.DfsInitData.DfsType].Value.ToString().Equals(DfsInitProp.TypeOmniAndDual))
            {
                Blackboard.Properties[DfsInitProp.DfsInitData.MaximumStableGainDual].Value = Dfs.MaximumStableGainDual;
                Blackboard.Properties[DfsInitProp.DfsInitData.CCoefficients].Value = Dfs.CCoefficients;
            }
            else
            {
                Blackboard.Properties[DfsInitProp.DfsInitData.MaximumStableGainDual].Value = null;
            }
            // Pump count, both AFGC reference gains and BetaMin are written whatever the mode.
            Blackboard.Properties[DfsInitProp.DfsInitData.PumpCount].Value = Dfs.PumpCount;
            Blackboard.Properties[AfgcInitProp.FeedbackPathReferenceGain.Omni].Value = Dfs.FeedbackPathReferenceGainOmni;
            Blackboard.Properties[AfgcInitProp.FeedbackPathReferenceGain.Dual].Value = Dfs.FeedbackPathReferenceGainDual;
            Blackboard.Properties[AfgcInitProp.Various.BetaMin].Value = Dfs.BetaMin;

            // Telecoil
            Blackboard.Properties[DfsInitProp.DfsInitData.MaximumStableGainTC].Value = tcDfs.MaximumStableGain;
            Blackboard.Properties[DfsInitProp.DfsInitData.Telecoil].Value = tcDfs.Telecoil;
            Blackboard.Properties[DfsInitProp.DfsInitData.ACoefficientsTC].Value = tcDfs.ACoefficients;
            Blackboard.Properties[DfsInitProp.DfsInitData.BCoefficientsTC].Value = tcDfs.BCoefficients;
            Blackboard.Properties[DfsInitProp.DfsInitData.BScaleTC].Value = tcDfs.BScale;
            Blackboard.Properties[DfsInitProp.DfsInitData.BulkDelaysTC].Value = tcDfs.BulkDelays;
        }

        [Ratatosk.Product.RunAfter("FittingBlockHandler.ReadFittingBlock")]
        [Hidden]
        public void ReadMaximumStableGainData(Channel channel)
        {
            // These lookups and casts sit outside the try, so a failure here reaches the caller.
            DfsInitLayoutItem dfsItem = (DfsInitLayoutItem)Blackboard.LayoutItems[DfsInitProp.DfsLayoutItem];
            TeleCoilDfsInitLayoutItem tcDfsItem = (TeleCoilDfsInitLayoutItem)Blackboard.LayoutItems[DfsInitProp.TeleCoilLayoutItem];
            
            // Any exception from copying or publishing is swallowed. Properties written before the
            // failure keep their new values, and the rest keep their old ones.
            try
            {
                Blackboard.StorageLayout.FittingBlock.CopyDataInto(dfsItem);
                Blackboard.StorageLayout.FittingBlock.CopyDataInto(tcDfsItem);
                // Runs only after both copies succeed, so the properties are never filled from a
                // half-copied pair of items.
                UpdateProperties(dfsItem, tcDfsItem);
            
            }
            catch { }
            
        }
    }
}
