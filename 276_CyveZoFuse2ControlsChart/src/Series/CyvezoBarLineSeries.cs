/*
 * Renders a line series and then draws its point labels in a separate pass after the line and
 * markers.
 */
using OxyPlot;
using OxyPlot.Series;

namespace CyveZo.Fuse2.Controls.Chart.Series
{
  class CyvezoBarLineSeries : LineSeries
  {
    public override void Render(IRenderContext rc)
    {
      var originalLabelFormatString = LabelFormatString;
      // Clearing the format string keeps base.Render from drawing labels. An empty string is left
      // as null afterwards.
      LabelFormatString = null;
      base.Render(rc);

      if (string.IsNullOrEmpty(originalLabelFormatString) == false)
      {
        // Now set the label format string.
        LabelFormatString = originalLabelFormatString;

        // ... and re-render it.
        RenderPointLabels(rc);
      }
    }
  }
}
