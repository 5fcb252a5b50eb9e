/*
 * OxyPlot category axis that draws its own labels when positioned at the bottom. Each label is
 * wrapped to at most two lines that fit between ticks, and overflow on the second line is cut with
 * "...". WPF FormattedText measures the text and finds where it wraps, while the lines themselves
 * go through the OxyPlot render context. Every other axis position and render pass is left to the
 * base class.
 */
using OxyPlot;
using OxyPlot.Axes;
using System;
using System.Windows;
using Point = System.Windows.Point;
using System.Windows.Media;
using HorizontalAlignment = OxyPlot.HorizontalAlignment;
using VerticalAlignment = OxyPlot.VerticalAlignment;

namespace CyveZo.Fuse2.Controls.Chart.Series
{
    internal class CyvezoCategoryAxis : CategoryAxis
    {
        /// <summary>
        /// Divisor applied to the available tick spacing before subtracting padding, giving the
        /// maximum label width used for wrapping.
        /// </summary>
        internal const double _DpiFactor = 1.3333333333333333;

        /// <summary>
        /// One line's height is taken as 1.05 times the measured single-line height. A wrapped
        /// height above that counts as more than one line.
        /// </summary>
        private const double _TextHeightFactor = 1.05;

        /// <summary>
        /// The base renders pass 0 and all non-bottom axes. On later passes this override replaces
        /// the base label drawing for a bottom axis.
        /// </summary>
        public override void Render(IRenderContext rc, int pass)
        {
            if ((Position != AxisPosition.Bottom) ||
                (pass == 0))
            {
                base.Render(rc, pass);
                return;
            }

            this.GetTickValues(out var majorValues, out var minorValues, out _);
            // With no major ticks, no labels are drawn.
            var count = majorValues?.Count ?? 0;
            if (count == 0)
            {
                return;
            }

            // Padding between text position and axis
            var padding = 5.0;
            var y = PlotModel.PlotArea.Bottom + padding;
            // The width comes from the screen distance between the second major tick and the first
            // minor tick. With a single tick, the data range is used instead.
            var maxLabelWidth = count > 1 ? (Transform(majorValues[1]) - Transform(minorValues[0])) : (ActualMaximum - ActualMinimum);
            // For example, 120 px gives 120 / 1.333 − 10 = 80 px. Negative results become 0.
            maxLabelWidth = Math.Max(maxLabelWidth / _DpiFactor - 2 * padding, 0);
            foreach (var item in majorValues) //x and y is for the text. Not the axis
            {
                if ((item < ActualMinimum) || (item > ActualMaximum))
                {
                    continue;
                }

                var x = Transform(item);
                var va = HorizontalAlignment.Center;
                var ha = VerticalAlignment.Top;
                var pt = new ScreenPoint(x, y);
                // Without labels, the text is empty and draws nothing visible.
                var text = ((Labels?.Count ?? 0) > 0 ? FormatValue(item) : string.Empty).Trim();

                var dpiBase = PlotModel?.PlotView as FrameworkElement;
                // Uses the view's PixelsPerDip when the plot view is a FrameworkElement, otherwise
                // 1.
                var dpiFactor = dpiBase is null ? 1.0 : VisualTreeHelper.GetDpi(dpiBase).PixelsPerDip;
                var formattedText = new FormattedText(text, System.Globalization.CultureInfo.CurrentUICulture, System.Windows.FlowDirection.LeftToRight, new Typeface(ActualFont), ActualFontSize, Brushes.Black, dpiFactor);
                var lineHeight = _TextHeightFactor * formattedText.Height;

                formattedText.Trimming = System.Windows.TextTrimming.CharacterEllipsis;
                formattedText.MaxTextWidth = maxLabelWidth;
                // Limits measurement to two lines at the label width. After this, Height reports
                // the wrapped height.
                formattedText.MaxTextHeight = Math.Max(1, 2 * lineHeight);

                if (formattedText.Height <= lineHeight)
                {
                    rc.DrawText(pt, text, ActualTextColor, ActualFont, ActualFontSize, ActualFontWeight, 0, va, ha);
                }
                else
                {
                    var originPoint = new Point(0, 0);
                    var breakIndex = 1;
                    // Grows the highlighted prefix until its bounds exceed one line. breakIndex −
                    // 1 is then the first character on the second line, or the text length when no
                    // wrap is found.
                    for (; breakIndex < text.Length; breakIndex++)
                    {
                        var highlightGeometry = formattedText.BuildHighlightGeometry(originPoint, 0, breakIndex);
                        if (highlightGeometry.Bounds.Height > lineHeight)
                        {
                            break;
                        }
                    }

                    var line = text.Substring(0, breakIndex - 1).Trim();
                    rc.DrawText(pt, line, ActualTextColor, ActualFont, ActualFontSize, ActualFontWeight, 0, va, ha);

                    pt = new ScreenPoint(pt.X, pt.Y + lineHeight);
                    // The remainder is measured again on its own to see whether it fits on the
                    // second line.
                    text = text.Substring(breakIndex - 1).Trim();
                    formattedText = new FormattedText(text, System.Globalization.CultureInfo.CurrentUICulture, System.Windows.FlowDirection.LeftToRight, new Typeface(ActualFont), ActualFontSize, Brushes.Black, dpiFactor);
                    formattedText.Trimming = System.Windows.TextTrimming.CharacterEllipsis;
                    formattedText.MaxTextWidth = maxLabelWidth;
                    formattedText.MaxTextHeight = 2 * lineHeight;

                    if (formattedText.Height < lineHeight)
                    {
                        rc.DrawText(pt, text, ActualTextColor, ActualFont, ActualFontSize, ActualFontWeight, 0, va, ha);
                    }
                    else
                    {
                        breakIndex = 1;
                        for (; breakIndex < text.Length; breakIndex++)
                        {
                            var highlightGeometry = formattedText.BuildHighlightGeometry(originPoint, 0, breakIndex);
                            if (highlightGeometry.Bounds.Height > lineHeight)
                            {
                                break;
                            }
                        }

                        // When the remainder still wraps, one more character is dropped before the
                        // wrap point to make room for "...". For example, if the break is found at
                        // index 10, nine characters would fit, so eight characters are kept and
                        // "..." is added.
                        line = text.Substring(0, breakIndex - 2).Trim() + "...";
                        rc.DrawText(pt, line, ActualTextColor, ActualFont, ActualFontSize, ActualFontWeight, 0, va, ha);
                    }
                }
            }
        }
    }
}
