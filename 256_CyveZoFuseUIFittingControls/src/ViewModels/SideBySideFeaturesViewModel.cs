using System;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DomainFeature.Interfaces;

namespace CyveZo.Fuse.UI.FittingControls.ViewModels
{
    /// <summary>
    /// One row of the advanced-feature page (used by 001's page and its view
    /// model): the row's feature ID and label, and each ear's feature and the view model that
    /// shows it.
    /// </summary>
    public class SideBySideFeaturesViewModel : IDisposable
    {
        public string ID { get; set; }

        public ObjectName Alias { get; set; }

        public IFeature LeftFeature { get; set; }

        public IFeature RightFeature { get; set; }

        public AbsractFeatureViewModel LeftFeatureViewModel { get; set; }

        public AbsractFeatureViewModel RightFeatureViewModel { get; set; }

        /// <summary>
        /// Whether the view model shows either ear of this row.
        /// </summary>
        public bool Contains(AbsractFeatureViewModel featureViewModel)
        {
            return featureViewModel != null && (featureViewModel == LeftFeatureViewModel || featureViewModel == RightFeatureViewModel);
        }

        public void Dispose()
        {
            if (LeftFeatureViewModel != null)
            {
                LeftFeatureViewModel.Dispose();
            }

            // A balance group's view model may stand on both ears; it is disposed once.
            if (RightFeatureViewModel != null && RightFeatureViewModel != LeftFeatureViewModel)
            {
                RightFeatureViewModel.Dispose();
            }

            LeftFeatureViewModel = RightFeatureViewModel = null;
        }
    }
}
