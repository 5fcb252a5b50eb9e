/*
 * Reports whether a domain curve's type is one of the six curve types listed below that allow
 * negative values.
 */
using CyveZo.XPlatform.Curves;

namespace CyveZo.Fuse2.UICommon
{
    public static class DomainCurveExtension
    {
        public static bool IsCurveTypeSupportingNegativeValues(this IDomainCurve curve)
        {
            var supported = false;

            // A null curve yields false, as does any curve type not listed, so callers need no
            // null check first.
            if (curve != null)
            {
                if (curve.CurveType == CurveType.MPO ||
                    curve.CurveType == CurveType.MaximumOutputRecd ||
                    curve.CurveType == CurveType.Endurance ||
                    curve.CurveType == CurveType.OTKneepointMap ||
                    curve.CurveType == CurveType.OTMaximumOutputMap ||
                    curve.CurveType == CurveType.OTKneepointVsMOMap)
                {
                    supported = true;
                }
            }

            return supported;
        }
    }
}
