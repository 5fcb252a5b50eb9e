using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.UI.UICommon
{
  /// <summary>
  /// Common helper functions for the curve types within the UI.
  /// 
  /// Could possibly be placed within UICurve, but here limits the coupling of the UI and Domain libraries.
  /// </summary>
  public static class UICurveHelper
  {
    /// <summary>
    /// Unmasks a curve type.
    /// </summary>
    public static CurveTypes GetUnmaskedCurveType(CurveTypes inType)
    {
      // Masked curve types map to their unmasked kind; every other type, including ones not listed
      // here, is returned unchanged.
      switch (inType)
      {
        case CurveTypes.MAC:
          return CurveTypes.AC;
        case CurveTypes.MBC:
          return CurveTypes.BC;
        default:
          return inType;
      }
    }

    /// <summary>
    /// Returns true if curve is of type AC (masked or unmasked).
    /// </summary>
    public static bool IsACCurveType(UICurve curve)
    {
      // A null curve yields false rather than throwing, so callers need not check first.
      if (curve != null)
        if (GetUnmaskedCurveType(curve.Type) == CurveTypes.AC)
          return true;

      return false;
    }

    /// <summary>
    /// Returns true if curve is of type BC (masked or unmasked).
    /// </summary>
    public static bool IsBCCurveType(UICurve curve)
    {
      // Same as the AC test, so MBC and BC both count as BC.
      if (curve != null)
        if (GetUnmaskedCurveType(curve.Type) == CurveTypes.BC)
          return true;

      return false;
    }
  }
}
