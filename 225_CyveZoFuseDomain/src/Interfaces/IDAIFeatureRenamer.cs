/*
 * Contract for renaming DAI features against their environments. One form takes a combined feature
 * with both sides' environments, and the other takes a single-side feature with one environment.
 */
using CyveZo.Fuse.DomainFeature.Interfaces;
using CyveZo.Fuse.DomainFeatures;
using CyveZo.Fuse.Domain.DomainSupport.Interfaces;
using CyveZo.Fuse.DataStorage;
using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.Domain.Interfaces
{
    public interface IDAIFeatureRenamer
    {
        void RenameDaiFeaturesCombinedSides(CombinedFeatureBase featureToRename,
            IEnvironment curLeftEnvironment, IEnvironment curRightEnvironment);
        void RenameDaiFeaturesIndependentSides(Feature featureToRename, IEnvironment curEnvironment);
    }
}
