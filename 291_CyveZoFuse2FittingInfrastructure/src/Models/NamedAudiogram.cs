/*
 * Pairs a display name for an import option with its audiogram curves and two flags telling
 * whether the curves are in-situ or conventional; AudiogramCurve gives a typed view of the first
 * curve.
 */
using System.Collections.ObjectModel;
using System.Linq;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;

namespace CyveZo.Fuse2.FittingInfrastructure.Models
{
    public class NamedAudiogram
    {
        public ObjectName ImportOptionName
        {
            get;
            set;
        }

        public ObservableCollection<ICurve> AudiogramCurves { get; set; }

        public bool IsCurrentInSitu
        {
            get;
            set;
        }

        public bool IsConventionalAudiogram
        {
            get;
            set;
        }

        public IAudiogramCurve AudiogramCurve
        {
            get
            {
                // Null when the collection is null or empty, or when its first curve is not an
                // IAudiogramCurve; later curves are never checked.
                return AudiogramCurves?.FirstOrDefault() as IAudiogramCurve;
            }
        }
    }
}
