/*
 * Converts between a frequency and its column header text, and builds a domain curve from the
 * header cells of a curve grid. Frequencies of 1000 or more are written in kilo units with a "K"
 * suffix, and parsing reverses this. GetDomainCurveFromCurveCells relies on that reversal to
 * recover the frequency of each column.
 */
using System;
using System.Collections.Generic;

using CyveZo.Fuse2.CurveAdjustmentControl;
using CyveZo.XPlatform.Curves;

namespace CyveZo.Fuse2.Pediatrics.Support
{
    public static class PediatricExtentions
    {
        #region Constants

        private const string ONE_K = "K";

        #endregion

        #region Methods

        /// <summary>
        /// 250 gives "250"; 1500 becomes 1.5 followed by "K". The decimal separator follows the
        /// current culture.
        /// </summary>
        public static string GetHeaderTitleFromFrequency(this short frequency)
        {
            if (frequency >= 1000)
            {
                return ((double)frequency / 1000) + ONE_K;
            }

            return frequency.ToString();
        }

        /// <summary>
        /// "2K" gives 2000 and "1.5K" gives 1500. Parsing the number before the K, in the current
        /// culture, times 1000 and rounded away from zero. Empty, whitespace or unparsable text
        /// yields 0. The K test is case-sensitive, so "2k" falls through to short.TryParse, which
        /// fails and returns 0.
        /// </summary>
        public static short GetFrequencyFromHeaderTitle(this string content)
        {
            short frequency = 0;
            if (!string.IsNullOrWhiteSpace(content))
            {
                if (content.Contains(ONE_K))
                {
                    content = content.Replace(ONE_K, string.Empty);
                    double frequency2 = 0;
                    if (double.TryParse(content, out frequency2))
                    {
                        frequency2 = frequency2 * 1000;
                        frequency = (short)System.Math.Round(frequency2, 0, MidpointRounding.AwayFromZero);
                    }
                }
                else
                {
                    short.TryParse(content, out frequency);
                }
            }

            return frequency;
        }

        /// <summary>
        /// A null sequence returns null rather than an empty curve. Only header cells with at least
        /// one child add a point. The point's x is the header's frequency and its y is the first
        /// child's content read as a double; cells whose child content does not parse are skipped.
        /// Points keep the order of the sequence.
        /// </summary>
        public static IDomainCurve GetDomainCurveFromCurveCells<T>(this IEnumerable<T> curveCells) where T : ICurveCell
        {
            IDomainCurve curve = null;

            if (curveCells != null)
            {
                curve = new DomainCurve();

                IList<IPoint> points = new List<IPoint>();

                foreach (var item in curveCells)
                {
                    ICurveCell curveCell = item as ICurveCell;

                    // The null test on curveCell also skips null entries in the sequence.
                    if (curveCell != null && curveCell.Content != null && curveCell.IsHeader &&
                        curveCell.Children != null && curveCell.Children.Count > 0)
                    {
                        short frequency = GetFrequencyFromHeaderTitle(curveCell.Content.ToString());
                        double value = 0;
                        if (double.TryParse(Convert.ToString(curveCell.Children[0].Content), out value))
                        {
                            points.Add(new DomainPoint(frequency, value));
                        }
                    }
                }

                curve.CurvePoints = new System.Collections.ObjectModel.ObservableCollection<IPoint>(points);
            }

            return curve;
        }

        #endregion
    }
}
