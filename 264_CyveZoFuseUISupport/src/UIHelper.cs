/*
 * Tests whether a UICurve is an air- or bone-conduction curve, in two forms that differ on masked
 * types.
 */
using CyveZo.Fuse.Common;
namespace CyveZo.Fuse.UI.Support
{


    public static class UICurveHelper
    {
        /// <summary>
        /// Folds the two masked types onto their unmasked forms; every other type is returned
        /// unchanged.
        /// </summary>
        public static CurveTypes GetUnmaskedCurveType(CurveTypes inType)
        {
            switch (inType)
            {
                case CurveTypes.AirConduction_Masked: return CurveTypes.AirConduction;
                case CurveTypes.BoneConduction_Masked: return CurveTypes.BoneConduction;
                default: return inType;
            }
        }

        /// <summary>
        /// Counts masked curves too: AirConduction_Masked passes here but fails the UIHelper
        /// extension of the same name. A null curve gives false.
        /// </summary>
        public static bool IsACCurveType(UICurve curve)
        {
            if (curve != null && GetUnmaskedCurveType(curve.Type) == CurveTypes.AirConduction) return true; else return false;
        }

        public static bool IsBCCurveType(UICurve curve)
        {
            if (curve != null && GetUnmaskedCurveType(curve.Type) == CurveTypes.BoneConduction) return true; else return false;
        }

    }

    public static class UIHelper
    {
        /// <summary>
        /// Extension form, called as curve.IsACCurveType(): matches only the exact unmasked type,
        /// so masked curves give false.
        /// </summary>
        public static bool IsACCurveType(this UICurve curve)
        {
            if (curve != null && curve.Type == CurveTypes.AirConduction) return true; else return false;
        }

        public static bool IsBCCurveType(this UICurve curve)
        {
            if (curve != null && curve.Type == CurveTypes.BoneConduction) return true; else return false;
        }
    }
}
