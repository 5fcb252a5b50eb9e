using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DomainFeature.Interfaces;
using CyveZo.Fuse.DomainServices;
using CyveZo.Fuse.UI.Support.Commands;
using CyveZo.Fuse.UI.Support.Models;

namespace CyveZo.Fuse.UI.CustomControls.Model
{
    /// <summary>
    /// The beeps view models' feature models: the side's features the
    /// criteria pick, a melody feature's model with its play command over the side's melody player.
    /// </summary>
    public class FeatureModelFactory : IFeatureModelFactory
    {
        private readonly IFeatureRetrievalService _RetrievalService;
        private readonly IMelodyPlayingService _MelodyService;

        public FeatureModelFactory(IFeatureRetrievalService retrievalService, IMelodyPlayingService melodyService)
        {
            _RetrievalService = retrievalService;
            _MelodyService = melodyService;
        }

        public IEnumerable<FeatureModel> GetModels(EarSide side, Func<IFeature, bool> matchCriteria = null)
        {
            return _RetrievalService.Get(side, matchCriteria).Select(f => f is IMelodyFeature
                ? new MelodyFeatureModel(f, _MelodyService != null ? new TogglePlayCommand(_MelodyService, f.ID) : null)
                : new FeatureModel(f)).ToList();
        }
    }
}

namespace CyveZo.Fuse.UI.CustomControls
{
    /// <summary>A feature with no values (used by the beeps view models): the model of a side that has none.</summary>
    public class EmptyFeature : CyveZo.Fuse.DomainFeatures.Feature
    {
    }
}
