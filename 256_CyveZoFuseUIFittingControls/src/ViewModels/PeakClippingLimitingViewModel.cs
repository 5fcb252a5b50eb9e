using System.Collections.Generic;
using System.Linq;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.DomainFeature.Interfaces;

namespace CyveZo.Fuse.UI.FittingControls.ViewModels
{
    /// <summary>
    /// The compression-limit-mode row of the advanced-feature page (used by 001's
    /// page and 225's CompressionModeManager, which sets the feature by the program's compression
    /// mode): in linear mode the peak-clipping values (soft, semi-hard) to choose from; in the
    /// other modes compression limiting alone, which the row shows but does not let change.
    /// </summary>
    public class PeakClippingLimitingViewModel : BasicFeatureViewModel
    {
        public PeakClippingLimitingViewModel(IFeature feature, Program program)
        {
            Feature = feature;
            Program = program;
        }

        public Program Program { get; private set; }

        public bool IsLinear
        {
            get { return Program != null && CompressionModeManager.GetCompressionMode(Program) == CurveCompressionMode.Linear; }
        }

        public IEnumerable<IFeatureValue> Values
        {
            get
            {
                if (Feature == null || Feature.Values == null)
                {
                    return Enumerable.Empty<IFeatureValue>();
                }

                bool linear = IsLinear;
                return Feature.Values.Values.Where(v => linear
                    ? v.FeatureValueId == "SoftPeakClipping" || v.FeatureValueId == "SemiHardClipping"
                    : v.FeatureValueId == "CompressionLimiting").ToList();
            }
        }
    }
}
