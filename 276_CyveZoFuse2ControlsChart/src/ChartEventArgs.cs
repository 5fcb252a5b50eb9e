using System;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.Controls.Chart
{
  /// <summary>
  /// Asks for the text of an axis label: Value is the axis value, Label starts as its number and
  /// a handler may replace it.
  /// </summary>
  public class FormatLabelEventArgs : EventArgs
  {
    public double Value { get; }
    public ObjectName Label { get; set; }

    public FormatLabelEventArgs(double value, ObjectName label)
    {
      Value = value;
      Label = label;
    }
  }

  /// <summary>
  /// Tells which category of a bar chart was clicked, counted from zero.
  /// </summary>
  public class CategoryClickedEventArgs : EventArgs
  {
    public int Index { get; }

    public CategoryClickedEventArgs(int index)
    {
      Index = index;
    }
  }
}
