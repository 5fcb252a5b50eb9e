using System;
using System.Windows;
using System.Windows.Markup;
using System.IO;
using System.Xml;
using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.UI.UICommon
{
  /// <summary>
  /// Common helper functions for the UI.
  /// </summary>
  public static class UIHelper
  {
    /// <summary>
    /// Returns true if curve is of type AC.
    /// </summary>
    public static bool IsACCurveType(this UICurve curve)
    {
      // Unlike UICurveHelper.IsACCurveType, this compares the type directly, so a masked MAC curve
      // gives false.
      if (curve != null)
        if (curve.Type == CurveTypes.AC)
          return true;

      return false;
    }

    /// <summary>
    /// Returns true if curve is of type BC.
    /// </summary>
    public static bool IsBCCurveType(this UICurve curve)
    {
      // Only plain BC matches here; MBC gives false.
      if (curve != null)
        if (curve.Type == CurveTypes.BC)
          return true;

      return false;
    }

    /// <summary>
    /// Create an exact duplicate copy of UIElement.
    /// </summary>
		/// <param name="Source">The UIElement to be cloned.</param>
    public static UIElement CloneElement(UIElement Source)
    {
      // A null source gives null instead of throwing.
      if (Source == null)
        return null;

      // The copy is made by writing the element to XAML and reading it back, so only what
      // XamlWriter can serialize survives; event handlers and bindings are not kept.
      string SaveXML = XamlWriter.Save(Source);
      StringReader StringReader = new StringReader(SaveXML);
      XmlReader XmlReader = XmlReader.Create(StringReader);
			return (UIElement)XamlReader.Load(XmlReader);
    }

  }
}
