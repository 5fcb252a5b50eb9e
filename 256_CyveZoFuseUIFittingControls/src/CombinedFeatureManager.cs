using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainFeature.Interfaces;
using CyveZo.Fuse.DomainFeatures;
using CyveZo.Fuse.Library.StringService;

namespace CyveZo.Fuse.UI.FittingControls
{
    /// <summary>
    /// The advanced features of both ears paired by ID (used by 001's fitting
    /// and advanced-feature pages): the features of each instrument's current program whose UI
    /// category is an advanced feature, right ear first, those the display-order precedence names
    /// first in its order; and the EVFT mode of an ear following the noise tracker copied to it.
    /// </summary>
    public class CombinedFeatureManager : INotifyPropertyChanged
    {
        private readonly ISession _Session;

        public event PropertyChangedEventHandler PropertyChanged;

        public CombinedFeatureManager(ISession session, IStringServiceManager stringService)
        {
            _Session = session;
        }

        public List<string> FeatureDisplayOrderPrecedence { get; set; } = new List<string>();

        public ObservableCollection<CombinedFeature> CombinedFeatures { get; } = new ObservableCollection<CombinedFeature>();

        public void BuildFeaturesList()
        {
            var combined = new List<CombinedFeature>();
            AddFeatures(combined, _Session.ActiveProductRight, EarSide.RIGHT_EAR);
            AddFeatures(combined, _Session.ActiveProductLeft, EarSide.LEFT_EAR);

            List<string> precedence = FeatureDisplayOrderPrecedence ?? new List<string>();
            CombinedFeatures.Clear();
            foreach (CombinedFeature feature in combined.OrderBy(f => precedence.Contains(f.ID) ? precedence.IndexOf(f.ID) : precedence.Count))
            {
                CombinedFeatures.Add(feature);
            }

            OnCombinedFeaturesChanged();
        }

        public void ClearFeaturesList()
        {
            CombinedFeatures.Clear();
            OnCombinedFeaturesChanged();
        }

        /// <summary>
        /// After the noise tracker was copied to an ear, that ear's EVFT mode and PNR follow it
        /// (recorded for undo).
        /// </summary>
        public void SyncEVFTMode(IFeature feature, EarSide side)
        {
            if (feature == null || feature.ID != "NoiseTracker")
            {
                return;
            }

            ActiveProduct activeProduct = _Session.GetActiveProduct(side);
            if (activeProduct != null && activeProduct.CurrentProgram != null)
            {
                EVFT2AndPNRManager.SyncEVFTWithPNR(activeProduct.CurrentProgram.Environment, true);
            }
        }

        private static void AddFeatures(List<CombinedFeature> combined, ActiveProduct activeProduct, EarSide side)
        {
            if (activeProduct == null || activeProduct.CurrentProgram == null || activeProduct.CurrentProgram.Environment == null || activeProduct.CurrentProgram.Environment.Features == null)
            {
                return;
            }

            foreach (IFeature feature in activeProduct.CurrentProgram.Environment.Features.Values.Where(f => f.UICategory != null && f.UICategory.Contains("AdvancedFeature")))
            {
                CombinedFeature pair = combined.FirstOrDefault(c => c.ID == feature.ID);
                if (pair == null)
                {
                    pair = new CombinedFeature { ID = feature.ID };
                    combined.Add(pair);
                }

                if (side == EarSide.LEFT_EAR)
                {
                    pair.LeftFeature = feature;
                }
                else
                {
                    pair.RightFeature = feature;
                }
            }
        }

        private void OnCombinedFeaturesChanged()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CombinedFeatures)));
        }
    }
}
