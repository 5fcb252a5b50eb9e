/*
 * Shows volume control beeps: the constructor narrows the features to melody features in the "VC"
 * UI category, presents them as sliders and registers this class's string ids. The header is only
 * a title, built from the VolumeControl string.
 */
using CyveZo.Fuse.DomainServices;
using CyveZo.Fuse.UI.Support.Models;
using CyveZo.Fuse.Common;
using System.Collections.Generic;
using CyveZo.Fuse.DomainFeature.Interfaces;
using CyveZo.Fuse.DomainFeatures;

namespace CyveZo.Fuse.UI.CustomControls.BeepsVc.ViewModels
{
    public class VolumeControlViewModel : BeepsBaseViewModel
    {
        public VolumeControlViewModel(IServiceFactory factory, Dictionary<EarSide, IMelodyPlayingService> melodyServices) : base(factory, melodyServices)
        {
            FeatureFilter = (f) => f.UICategory == "VC" && f is MelodyFeature;
            MelodyMode = MelodyUIPresenter.SliderType;
            AddStrings(typeof(LocalStringIDs));
        }

        protected override CombinedModel MakeHeader(object parameter)
        {
            return new CombinedModel(StringService.GetString(LocalStringIDs.VolumeControl));
        }

        /// <summary>
        /// These ids are registered through AddStrings in the constructor, and MakeHeader looks up
        /// its title through VolumeControl.
        /// </summary>
        public static class LocalStringIDs
        {
            public static readonly string DbSpl = "3802";
            public static readonly string VolumeControl = "7532";
        }

    }
}
