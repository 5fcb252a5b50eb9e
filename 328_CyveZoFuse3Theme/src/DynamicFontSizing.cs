/*
 * Scales font sizes linearly with screen width or height between a minimum and a maximum reference
 * screen size. Callers fill FontSizeKey, set each entry's small and large sizes through
 * UpdateFontSizeKey, then call GetFontSize with the current screen size; string overloads first
 * look the entry up by resource key. BasedOnHeight picks the driving dimension, and MaxAspectRatio
 * caps how wide a screen may count.
 */
using System;
using System.Collections.Generic;

namespace CyveZo.Fuse3.Theme
{
    public class DynamicFontSizing
    {
        #region Fields

        /// <summary>
        /// Tuples hold width in Item1 and height in Item2; both must be non-null because
        /// GetFontSize reads them without checking.
        /// </summary>
        private readonly Tuple<double, double> _MinScreenSize;
        private readonly Tuple<double, double> _MaxScreenSize;

        #endregion

        #region Construction

        /// <summary>
        /// Defaults to a 1024x738 minimum and a 1920x1080 maximum, matching the reference sizes
        /// described on FontSizeKey.
        /// </summary>
        public DynamicFontSizing()
            : this(new Tuple<double, double>(1024.0, 738.0), new Tuple<double, double>(1920.0, 1080.0))
        { }

        public DynamicFontSizing(Tuple<double, double> minScreenSize, Tuple<double, double> maxScreenSize)
        {
            SetTotalDecimals(2);
            SetMaxAspectRatio(2.01);
            _MinScreenSize = minScreenSize;
            _MaxScreenSize = maxScreenSize;
        }

        #endregion

        #region Methods

        public int TotalDecimals { get; private set; }

        public double MaxAspectRatio { get; private set; }

        public void SetTotalDecimals(int decimals)
        {
            // Negative values are ignored and the previous setting stays; values above 15 are
            // accepted here but make Math.Round throw inside GetFontSize.
            if (decimals >= 0)
            {
                TotalDecimals = decimals;
            }
        }

        public void SetMaxAspectRatio(double aspectRatio)
        {
            // Zero or negative ratios are ignored, so the divisor used in GetFontSize stays
            // positive.
            if (aspectRatio > 0)
            {
                MaxAspectRatio = aspectRatio;
            }
        }

        public void UpdateFontSizeKey(string fontSizeResourceKey, double size, bool isSmall)
        {
            UpdateFontSizeKey(GetFontSizeKey(fontSizeResourceKey), size, isSmall);
        }

        public void UpdateFontSizeKey(FontSizeKey fontSizeKey, double size, bool isSmall)
        {
            if (fontSizeKey != null)
            {
                // Sizes below 1 are raised to 1; isSmall writes the size for the minimum screen,
                // otherwise the size for the maximum screen.
                if (size < 1)
                {
                    size = 1;
                }
                if (isSmall)
                {
                    fontSizeKey.OriginalFontSize = size;
                }
                else
                {
                    fontSizeKey.MaxFontSize = size;
                }
            }
        }

        public double SetFontSize(Tuple<double, double> currentScreenSize, string resourceKey)
        {
            return SetFontSize(currentScreenSize, GetFontSizeKey(resourceKey));
        }

        /// <summary>
        /// Only returns the computed size; nothing is stored on this object or on the key.
        /// </summary>
        public double SetFontSize(Tuple<double, double> currentScreenSize, FontSizeKey fontSizeKey)
        {
            return GetFontSize(currentScreenSize, fontSizeKey);
        }

        public double GetFontSize(Tuple<double, double> currentScreenSize, string resourceKey)
        {
            return GetFontSize(currentScreenSize, GetFontSizeKey(resourceKey));
        }

        public double GetFontSize(Tuple<double, double> currentScreenSize, FontSizeKey fontSizeKey)
        {
            // double.MinValue is returned when either argument is null, including when a resource
            // key matched no entry.
            double fontSize = double.MinValue;
            if (currentScreenSize != null && fontSizeKey != null)
            {
                double currentWidthOrHeightDependingOnDirection;
                double minWidthOrHeightDependingOnDirection;
                double maxWidthOrHeightDependingOnDirection;
                if (BasedOnHeight)
                {
                    currentWidthOrHeightDependingOnDirection = currentScreenSize.Item2;
                    minWidthOrHeightDependingOnDirection = _MinScreenSize.Item2;
                    maxWidthOrHeightDependingOnDirection = _MaxScreenSize.Item2;
                    // A too-wide screen or zero height counts as width divided by MaxAspectRatio:
                    // 3000x1000 at 2.01 gives about 1492.5.
                    if (!IsSizeInAspecRatio(currentScreenSize))
                    {
                        currentWidthOrHeightDependingOnDirection = currentScreenSize.Item1 / MaxAspectRatio;
                    }
                }
                else
                {
                    currentWidthOrHeightDependingOnDirection = currentScreenSize.Item1;
                    minWidthOrHeightDependingOnDirection = _MinScreenSize.Item1;
                    maxWidthOrHeightDependingOnDirection = _MaxScreenSize.Item1;
                    if (!IsSizeInAspecRatio(currentScreenSize))
                    {
                        // Width becomes MaxAspectRatio times height, so 2560x1080 counts as
                        // 2170.8; a zero height yields zero and falls back to OriginalFontSize.
                        currentWidthOrHeightDependingOnDirection = MaxAspectRatio * currentScreenSize.Item2;
                    }
                }

                if (currentWidthOrHeightDependingOnDirection <= 0)
                {
                    fontSize = fontSizeKey.OriginalFontSize;
                }
                else
                {
                    double fontSizeDifference = fontSizeKey.MaxFontSize - fontSizeKey.OriginalFontSize;
                    double sizeDifference = maxWidthOrHeightDependingOnDirection - minWidthOrHeightDependingOnDirection;
                    // Line through (min, OriginalFontSize) and (max, MaxFontSize), slope 1 if min
                    // equals max. With widths 1024..1920 and sizes 12..20, m is 8/896 and n about
                    // 2.857, so width 1472 gives 16.
                    double m = sizeDifference != 0 ? fontSizeDifference / sizeDifference : 1;
                    double n = -(m * minWidthOrHeightDependingOnDirection) + fontSizeKey.OriginalFontSize;
                    fontSizeDifference = m * currentWidthOrHeightDependingOnDirection + n;

                    // Only the top is clamped: below the minimum the size drops under
                    // OriginalFontSize, e.g. width 512 gives about 7.43 above.
                    fontSize = Math.Round(fontSizeDifference, TotalDecimals);
                    if (fontSize > fontSizeKey.MaxFontSize)
                    {
                        fontSize = Math.Round(fontSizeKey.MaxFontSize, TotalDecimals);
                    }
                }
            }

            return fontSize;
        }

        #endregion

        #region Helpers

        private bool IsSizeInAspecRatio(Tuple<double, double> currentScreenSize)
        {
            return currentScreenSize.Item2 > 0 && (currentScreenSize.Item1 / currentScreenSize.Item2 <= MaxAspectRatio);
        }

        private FontSizeKey GetFontSizeKey(string resourceKey)
        {
            // Returns the first entry in list order whose ResourceKey or LargeResourceKey equals
            // the key, case-sensitive; entries with a blank ResourceKey are skipped even if their
            // LargeResourceKey matches.
            FontSizeKey fontSizeKey = null;
            if (FontSizeKey != null)
            {
                if (!string.IsNullOrWhiteSpace(resourceKey))
                {
                    foreach (FontSizeKey fontSize in FontSizeKey)
                    {
                        if (fontSize != null)
                        {
                            if (!string.IsNullOrWhiteSpace(fontSize.ResourceKey))
                            {
                                if (resourceKey.Equals(fontSize.ResourceKey, StringComparison.Ordinal) || resourceKey.Equals(fontSize.LargeResourceKey, StringComparison.Ordinal))
                                {
                                    fontSizeKey = fontSize;
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            return fontSizeKey;
        }

        #endregion

        #region Properties

        public bool BasedOnHeight { get; set; }

        public IList<FontSizeKey> FontSizeKey { get; set; }

        #endregion
    }
}
