using System;
using System.Windows;

namespace CyveZo.Fuse.UI.CustomChartBase
{
    /// <summary>
    /// Static conversions between chart coordinates and frequency or intensity; every method reads
    /// its geometry from the ChartCtrlProperties passed in, so callers must pass the same props
    /// they used to draw.
    /// </summary>
    public static class ChartMathLib
    {
        /// <summary>
        /// movetowidth values to the closest senstivity mark.
        /// sensitivity marks are multiples of ChartCtrlProperties.dbSensistivityRange
        /// </summary>
        public static double ApplySensitivity(double yPos, ChartCtrlProperties props)
        {
            // Get the y pos boundaries of the intensity range
            double minY = ChartMathLib.ConvertdBToY(props.MinIntensity, props);
            double maxY = ChartMathLib.ConvertdBToY(props.MaxIntensity, props);
            // Swapped because ConvertdBToY flips the axis when YAxis_Top_dB is above
            // YAxis_Bottom_dB, so MinIntensity can map to the larger y.
            if (minY > maxY)
            {
                double tempY = maxY;
                maxY = minY;
                minY = tempY;
            }

            // If the y pos is outside the intensity range, return the closest boundary y pos
            if (yPos < minY) return minY;
            if (yPos > maxY) return maxY;

            // Get the dB level for the y pos
            double db = ChartMathLib.ConvertYTodB(yPos, props);

            // To know to which sides we are shifting or keep the db we are on (we can get values like 15.1 for example):
            // Get the rest from dividing the db by the sensitivity factor
            double dbRemainder = db % props.dbSensistivityRange;
            if (dbRemainder < 0) dbRemainder += props.dbSensistivityRange;
            // NaN appears when dbSensistivityRange is zero or NaN; the position is then returned
            // unsnapped.
            if (double.IsNaN(dbRemainder)) return yPos;
            // Already on a step, so no conversion round trip is done.
            if (dbRemainder == 0) return yPos;

            // Get to the closest db " step " in the sensitivity factor (after\before the db)
            // can be either used (depends on the db value)
            double closestHigherDb = db + (props.dbSensistivityRange - dbRemainder);
            double closestLowerDb  = db - dbRemainder;

            // The X-Axis value will be set to one of the two db values
            Boolean isDbValueToSet = false;
            // A tie picks the lower step, since only a strictly closer higher step sets the flag.
            if (Math.Abs(db - closestLowerDb) > Math.Abs(db - closestHigherDb))
                isDbValueToSet = true;

            // We have the closest db value, convert it to y scaled pos to get the pos in the chart to move to
            if (isDbValueToSet)
            {
                //.... but we have to keep the closest db in boundaries
                if (closestHigherDb > props.MaxIntensity) return ChartMathLib.ConvertdBToY(props.MaxIntensity, props);
                // The y returned here is rounded to two decimals by ConvertdBToY.
                return ChartMathLib.ConvertdBToY(closestHigherDb, props);
            }
            else
            {
                //.... but we have to keep the closest db in boundaries
                if (closestLowerDb < props.MinIntensity) return ChartMathLib.ConvertdBToY(props.MinIntensity, props);
                return ChartMathLib.ConvertdBToY(closestLowerDb, props);
            }
        }

        /// <summary>
        /// Convert Hz value to X-Axis scaled main chart width.
        /// </summary>
        /// <returns>pixel size -Left size</returns>
        public static double ConvertHzToX(double dHz, ChartCtrlProperties props)
        {
            // A zero-width chart, NaN or zero Hz all map to x 0, which also keeps Math.Log away
            // from zero.
            if (props.MainChartWidth == 0) return 0.0;
            if (Double.IsNaN(dHz))         return 0.0;
            if (dHz == 0)                  return 0.0;

            //****************************************
            // Standard Linear scaling           Log scaling
            //
            // Y = ax + b                        Y = 2^(a[ln(x)] + b)
            //
            //Pixel size * x - Hz          * Constant----Pixel size * (2^(a[Ln of x]) + b
            //               ------------                ------------------------------
            //                (Max - Min)                 (Ln of Max) - (Ln of Min) + b
            //

            double dInitConstant = props.FrequencyIndent;
            int iNumberOfLogDivisions = props.NumberOfSolidXLogRegions;
            //The width between two log scale numbers.
            double dWidthOneLogRegion = (props.MainChartWidth - 2 * dInitConstant) / iNumberOfLogDivisions;
            double dValueForLog;

            double dConstant4ChartScalingTemp;
            if (props.XAxisScale == XAxisScaleType.Logarithmic)
            {
                // Octaves above InitialFrequency, for example 1000 Hz from 250 Hz gives 2.
                dValueForLog = Math.Log(dHz, 2) - Math.Log(props.InitialFrequency, 2);

                double numerator = Math.Log((double)props.MaxFrequency, 2) - Math.Log((double)props.InitialFrequency, 2);
                // Guards against dividing by zero when MaxFrequency equals InitialFrequency.
                if (numerator == 0)
                    numerator = iNumberOfLogDivisions;
                // Multiplies the final sum, so the indent is also scaled; ConvertXToHz divides by
                // the same factor before removing the indent.
                dConstant4ChartScalingTemp = iNumberOfLogDivisions / numerator;
            }
            else
            {
                // Linear mode uses MinFrequency while log mode uses InitialFrequency as its
                // origin.
                dValueForLog = dHz - props.MinFrequency;
                dConstant4ChartScalingTemp = 1;
            }

            // Negative results, from frequencies below the origin, are clamped to 0.
            return (Math.Max(((dWidthOneLogRegion) * dValueForLog + dInitConstant) * dConstant4ChartScalingTemp, 0));
        }

        /// <summary>
        /// Convert X-Axis scaled main chart width pixel to Hz.
        /// </summary>
        /// <remarks>
        /// This function computes the Hz value from the reverse algorithm of
        /// the function "ConvertHzToX"(which is in the same class above this one).
        /// Both functions use linear scaling or linear-logarithmic scaling.
        /// Linear is easy to compute using first-order curve .HOWEVER -
        /// Linear-Logarithmic scaling compution required multiple steps:
        /// [Ln = Natural LOG(x)],
        ///
        /// Linear-scaling (first-order equation)
        /// Y = ax + b
        ///
        /// Pixel size * ((Hz * Constant) - Constant)
        /// --------------------------------
        ///  (Max - Min)  * Constant
        ///
        /// Algorithm flow as mentioned above:
        ///                                         [(Pos/ConstantScaling)- bConstant]
        ///                                         ---------------------------------- =(a)
        ///                                                   aConstant
        ///
        /// Linear-LOG compution:                   -Inverse of Ln (LOG base e)
        ///                                         Doing: X^e
        ///                                         where 'e' = 2.71...(constant)
        ///
        ///                                         Using scaling factor (ConstantScaling)
        ///
        ///                                         Doing: [(Ln(max) - LN(MIN)] {which will
        ///                                         give ou "iNumberOfLogDivisions" here}
        ///------------------------------------------------------------------------------------
        ///Steps Algorithm:
        ///                         *[(Pos/ConstantScaling)- Constant               *ConstantScaling
        /// (2^a(Ln(Min))+a(Ln(Hz))----------- -------------------       = (Hz)    ---------------
        ///                                         aConstant                       ConstantScaling
        /// </remarks>
        /// <returns>Hz value in integer format</returns>
        public static double ConvertXToHz(double xPos, ChartCtrlProperties props)
        {
            // Clamps to the drawn range, so the inverse formula only sees positions between the
            // two end frequencies.
            if (xPos < ChartMathLib.ConvertHzToX(props.InitialFrequency, props)) return props.InitialFrequency;

            if (xPos > ChartMathLib.ConvertHzToX(props.FinalFrequency, props)) return props.FinalFrequency;

            double dInitConstant = props.FrequencyIndent;
            int iNumberOfLogDivisions = props.NumberOfSolidXLogRegions;

            //The width between two log scale numbers.
            double dWidthOneLogRegion = (props.MainChartWidth - 2 * dInitConstant) / iNumberOfLogDivisions;
            double ConstantScaling;
            if (props.XAxisScale == XAxisScaleType.Logarithmic)
            {
                double numerator = Math.Log((double)props.MaxFrequency, 2) - Math.Log((double)props.InitialFrequency, 2);
                if (numerator == 0)
                    numerator = iNumberOfLogDivisions;
                ConstantScaling = iNumberOfLogDivisions / numerator;
            }
            else
            {
                ConstantScaling = 1;
            }
            // Undoes the overall factor applied last in ConvertHzToX, so it must come before the
            // indent is removed.
            xPos = xPos / ConstantScaling;

            double dProdInMathAlogoritm = (xPos - dInitConstant) / dWidthOneLogRegion;
            double dValueRaw;
            if (props.XAxisScale == XAxisScaleType.Logarithmic)
            {
                // Inverse of the log branch: 2 regions past the indent from 250 Hz gives 2^(2 +
                // log2 250) = 1000 Hz.
                dValueRaw = Math.Pow(2, dProdInMathAlogoritm + Math.Log(props.InitialFrequency, 2));
            }
            else
            {
                dValueRaw = dProdInMathAlogoritm + props.MinFrequency;
            }

            // Rounded to whole Hz, so repeated conversions can shift by up to half a hertz.
            return Math.Round(dValueRaw, 0);
        }

        /// <summary>
        /// Convert dB(SPL or HL) value to Y-Axis widthscaled main chart width.
        /// </summary>
        /// <remarks>   Type of scale will depend on the type of data being measured.
        /// XAxisContentType can define dB SPL (linear)
        /// Max Intensity -dB         Min Intensity dB
        /// --------------    = (a) * --------------    = Y Size
        /// YAxis_Top_dB              YAxis_Bottom_dB
        /// </remarks>
        /// <returns>Scaled double Y size -> of the control. ie 'pixels'.</returns>
        public static double ConvertdBToY(double dB, ChartCtrlProperties props)
        {
            // make sure the value is in the max and min possible as you can see in the chart
            if (dB > props.MaxIntensity) return ConvertdBToY(props.MaxIntensity, props);

            // Out-of-range values recurse with the bound itself, which then passes both checks, so
            // the recursion is one level deep.
            if (dB < props.MinIntensity) return ConvertdBToY(props.MinIntensity, props);

            double initialY = props.DecibelIndent;
            // Plot height without DecibelIndent at the top and bottom.
            double dMainChartHeight = props.MainChartHeight - 2 * initialY ; //yAxis Height size (should be changed according to scale)
            double dHeightChartScaling = props.MaxIntensity - props.MinIntensity;

            // Not sure what this is but without it there is an additional offset in the yposition where
            // it calculates from, i.e. the calculated position is below the true position on the chart.
            const double tinyDbValue = 0.000001;

            // Fraction of the intensity span: with span 130, offset 10 and 50 dB this gives 60/130
            // ≈ 0.46.
            double dConstant4ChartScaling = (dB + props.YZeroOffset) / (dHeightChartScaling + tinyDbValue);

            // Reverses the fraction when the top shows the higher dB, because screen y grows
            // downward.
            if (props.YAxis_Top_dB > props.YAxis_Bottom_dB)
                dConstant4ChartScaling = 1.0 - dConstant4ChartScaling;

            // Rounded to two decimals; ApplySensitivity and ConvertYTodB compare positions against
            // these rounded values.
            return Math.Round(dMainChartHeight * dConstant4ChartScaling + initialY,2);
        }

        /// <summary>
        /// Convert Pixel size to dB(SPL or HL) value.
        /// Scaled function is applied.
        /// </summary>
        /// <remarks>
        /// The algorithm is applied as follows:
        /// dbSize * dHeightChartScale
        /// _________________________- + (dYZeroOffset) = (dB) dB of Intensity
        /// dBMainChartHeight f
        /// </remarks>
        /// <returns>Converted double value. ie 'db'.</returns>
        public static double ConvertYTodB(double yPos, ChartCtrlProperties props)
        {
            // make sure the value is in the max and min possible as you can see in the chart
            if (yPos <= ConvertdBToY(props.YAxis_Top_dB, props)) return props.YAxis_Top_dB;

            // Positions beyond either axis end return that end's dB, so the result stays within
            // the axis labels.
            if (yPos >= ConvertdBToY(props.YAxis_Bottom_dB, props)) return props.YAxis_Bottom_dB;

            double initialY = props.DecibelIndent;
            double dMainChartHeight = props.MainChartHeight - 2 * initialY ; //yAxis Height size (should be changed according to scale)
            double dHeightChartScaling = props.MaxIntensity - props.MinIntensity;

            // Reverses ConvertdBToY but leaves out the tiny divisor term, so a round trip can
            // differ slightly.
            double dDbValue =  (yPos - initialY) / dMainChartHeight;//multiplied by 'dHeightChartScaling' which is calculated when dB scaling is set.

            if (props.YAxis_Top_dB > props.YAxis_Bottom_dB)
                dDbValue = 1.0 - dDbValue;

            // Rounded to two decimals, so the result is seldom exactly on a step and
            // ApplySensitivity has to snap it.
            return Math.Round(dDbValue * dHeightChartScaling - props.YZeroOffset, 2);
        }

        /// <summary>
        /// Converts the frequency value (in Hz) for display, including labels and tick marks
        /// </summary>
        /// <returns>
        /// string value of the Hz frequency in the display format.
        /// 1500 Hz should be 1.5K
        /// no changes below 1000 Hz
        /// </returns>
        public static String GetHzDisplayName(int hz)
        {
            if (hz >= 1000)
            {
                // Any value ending in 500 shows as a half, for example 1500 becomes "1.5K" and
                // 2500 becomes "2.5K"; other values are cut to whole thousands, so 1250 shows as
                // "1K".
                if (hz.ToString(System.Globalization.CultureInfo.CurrentCulture).EndsWith("500".ToString(System.Globalization.CultureInfo.CurrentCulture), StringComparison.CurrentCultureIgnoreCase))
                {
                    // The minus 1 makes no difference for values ending in 500; 1500 still gives
                    // 1.
                    int hz1k = (hz - 1) / 1000;
                    return (hz1k.ToString() + ".5K").ToString(System.Globalization.CultureInfo.CurrentCulture);
                }
                else
                {
                    return ((hz / 1000).ToString(System.Globalization.CultureInfo.InvariantCulture) + "K").ToString(System.Globalization.CultureInfo.CurrentCulture);
                }
            }

            return hz.ToString(System.Globalization.CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Offsets the line segment equally on both sides until it is 15 pixels in length. Used to display a new dragging line segment.
        /// An offset of 7.5 pixels is added both both points in the x and y direction, so that the line segment remains perpendicular to the slope,
        /// and the orientation of the points remains in the order entered.
        /// </summary>
        public static void GetSegmentPoints(Point newPoint, Point lastPoint, out Point startPt, out Point endPt)
        {
            // Each step is -1, 0 or 1, so both ends are pulled toward each other along the line.
            short deltaX = 0, deltaY = 0;
            double dblDistTotal;
            double cosAngle, sinAngle;
            const double lineSegmentOffset = 7.5;
            double xOffset, yOffset;

            // Convert the distance to double to use the operator "..dblDistTotal = Math.Sqrt(dblDistX * dblDistX + dblDistY * dblDistY)" later.
            double dblDistX = Math.Abs(newPoint.X - lastPoint.X);
            double dblDistY = Math.Abs(newPoint.Y - lastPoint.Y);

            // Calculate the direction, if the delta distance of X and Y is increase or decrease.
            if (newPoint.X > lastPoint.X)
            {
                deltaX = 1;
            }
            else if (newPoint.X == lastPoint.X)
            {
                deltaX = 0;
            }
            else
            {
                deltaX = -1;
            }

            if (newPoint.Y > lastPoint.Y)
            {
                deltaY = 1;
            }
            else if (newPoint.Y == lastPoint.Y)
            {
                deltaY = 0;
            }
            else
            {
                deltaY = -1;
            }

            // Compute the distance, sine and cosine of the angle used to create the painted line.
            dblDistTotal = Math.Sqrt(dblDistX * dblDistX + dblDistY * dblDistY);
            // Equal points give zero offsets, so both ends return unchanged instead of dividing by
            // zero.
            sinAngle = dblDistTotal != 0 ? (dblDistY / dblDistTotal) : 0;
            cosAngle = dblDistTotal != 0 ? (dblDistX / dblDistTotal) : 0;

            // Calculate the offset for all the point, so that the line segment remains perpendicular to the flat curve slob
            // and the order direction of the points remains increasing or decreasing accordingly.
            // The offset by calculate by hand decide, that the line segment should measure 15 pixels,
            //   divide evenly by both left and right offset by 7.5 pixels
            xOffset = cosAngle * lineSegmentOffset;
            yOffset = sinAngle * lineSegmentOffset;

            // Calculate the new left offset point(StartPt)
            startPt = new Point(lastPoint.X + deltaX * xOffset, lastPoint.Y + deltaY * yOffset);

            // Calculate the new right offset point(EndPt)
            endPt = new Point(newPoint.X + deltaX * (-1) * xOffset, newPoint.Y + deltaY * (-1) * yOffset);
        }

        /// <summary>
        /// Compare the frequency nodes of the chart with the input.
        /// </summary>
        public static Boolean IsChartNodeFrequency(double inFreq, ChartCtrlProperties props)
        {
            // Matches only exact whole-Hz values, so fractional input never matches; a null
            // XAxisFrequencies list throws.
            foreach (int f in props.XAxisFrequencies)
            {
                if (f == inFreq) return true;
            }

            return false;
        }
    }
}
