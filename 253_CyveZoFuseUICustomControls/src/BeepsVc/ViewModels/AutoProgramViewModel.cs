/*
 * Limits the beeps view model to the two melody features whose IDs pass the filter, shows them in
 * play mode, and builds its header from a localized string rather than from a feature.
 */
using System.Collections.Generic;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DomainFeature.Interfaces;
using CyveZo.Fuse.DomainServices;
using CyveZo.Fuse.UI.Support.Models;

namespace CyveZo.Fuse.UI.CustomControls.BeepsVc.ViewModels
{
    public class AutoProgramViewModel : BeepsBaseViewModel
    {
        public AutoProgramViewModel(IServiceFactory factory, Dictionary<EarSide, IMelodyPlayingService> melodyServices)
                : base(factory, melodyServices)
        {
            FeatureFilter = (IFeature f) => f.ID == "MelodyPlayer.DAILevel" || f.ID == "MelodyPlayer.AutoPhoneLevel";
            MelodyMode = MelodyUIPresenter.PlayType;

            // Registers the nested string IDs so that the header lookup in MakeHeader can resolve
            // AutoProgramBeeps.
            AddStrings(typeof(LocalStringIDs));
        }

        protected override CombinedModel MakeHeader(object parameter)
        {
            return new CombinedModel(StringService.GetString(LocalStringIDs.AutoProgramBeeps));
        }

        public static class LocalStringIDs
        {
            public static readonly string AutoProgramBeeps = "7533";
        }
    }
}
