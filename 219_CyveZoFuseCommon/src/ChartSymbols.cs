/*
 * Picks the marker shape and default brushes, stroke thickness and dash pattern for each chart
 * curve. The choice depends on curve type, ear side, input level and the masking and no-response
 * flags. GetChartNodeSymbol packs the ear, masking and no-response flags into one small integer,
 * and GetACBCSubTypeSymbol turns that integer into one of eight air or bone conduction markers.
 * The overload that takes a brand ResourceDictionary looks brushes up by key and otherwise falls
 * back to the plain overload or to black. GetACRightNoResponseArcPoint supplies the arrow start
 * point that Node_ACRightNoResponse draws from.
 */
namespace CyveZo.Fuse.Common
{
    using System;
    using System.Windows;
    using System.Windows.Media;

    public static class ChartSymbols
    {
        /// <summary>
        /// The three flags are distinct powers of two, so every mix of left ear, masked and no
        /// response adds up to a distinct subtype from 0 to 7, one for each case in
        /// GetACBCSubTypeSymbol.
        /// </summary>
        private const int _IsLeftEar = 1;
        private const int _IsMasked = 2;
        private const int _IsNoResponse = 4;

        /// <summary>
        /// One brush instance, shared by every in-situ curve stroke and handed out by the
        /// CurveBrushInsitu property.
        /// </summary>
        private static SolidColorBrush _CurveBrushInsitu = new SolidColorBrush(Color.FromArgb(255, 0xD8, 0x6C, 0));

        /// <summary>
        /// Example: left ear, masked and no response gives subtype 1 + 2 + 4 = 7, which selects a
        /// mask-left-no-response marker; right ear with neither flag gives 0.
        /// </summary>
        public static NodeShape GetChartNodeSymbol(CurveTypes type, EarSide side, bool isMasked, bool isNoResponse)
        {
            var result = default(NodeShape);

            int subtype = 0;

            if (side == EarSide.LEFT_EAR)
            {
                subtype += _IsLeftEar;
            }

            if (isMasked)
            {
                subtype += _IsMasked;
            }
            
            if (isNoResponse)
            {
                subtype += _IsNoResponse;
            }

            // Response, Gain, UCL, MCL and LDL ignore the side and flags, and LDL reuses the plain
            // AC right circle. A type with no case here, such as RECD, REUG or MPO, leaves result
            // at its default of null.
            switch (type)
            {
                case CurveTypes.Response:
                case CurveTypes.Gain:
                    result = new Node_Gain();
                    break;

                case CurveTypes.AirConduction:
                case CurveTypes.BoneConduction:

                    result = ChartSymbols.GetACBCSubTypeSymbol(type, subtype);

                    break;

                // In-situ air conduction is mapped onto the AC marker set, so its side and flags
                // pick a symbol exactly as for plain air conduction.
                case CurveTypes.InSituAirConduction:

                    result = ChartSymbols.GetACBCSubTypeSymbol(CurveTypes.AirConduction, subtype);

                    break;

                case CurveTypes.UCL:

                    result = new Node_UCLLeftandRight();

                    break;

                case CurveTypes.MCL:

                    result = new Node_MCLLeftandRight();

                    break;

                case CurveTypes.LDL:

                    result = new Node_ACRight();

                    break;
            }

            // Every marker gets a red one-unit stroke whatever the ear side, and a null result is
            // passed back unchanged, so callers must allow for null.
            if (result != null)
            {
                result.Stroke = Brushes.Red;
                result.StrokeThickness = 1;
            }

            return result;
        }

        public static NodeShape GetChartNodeSymbol(CurveTypes type, EarSide side)
        {
            return ChartSymbols.GetChartNodeSymbol(type, side, false, false);
        }

        public static NodeShape GetChartNodeSymbol(CurveTypes type)
        {
            // Right ear with no flags means subtype 0, the plain right-ear marker.
            return ChartSymbols.GetChartNodeSymbol(type, EarSide.RIGHT_EAR);
        }

        /// <summary>
        /// In every case the outer type picks BC over AC. A subtype outside 0 to 7, or any type
        /// other than AC or BC, reaches the final return and yields null.
        /// </summary>
        private static NodeShape GetACBCSubTypeSymbol(CurveTypes type, int subtype)
        {
            switch (type)
            {
                case CurveTypes.AirConduction:
                case CurveTypes.BoneConduction:
                    switch (subtype)
                    {
                        case 0: return type == CurveTypes.BoneConduction ? (NodeShape)new Node_BCRight() : new Node_ACRight();
                        case 1: return type == CurveTypes.BoneConduction ? (NodeShape)new Node_BCLeft() : new Node_ACLeft();
                        case 2: return type == CurveTypes.BoneConduction ? (NodeShape)new Node_BCMaskRight() : new Node_ACMaskRight();
                        case 3: return type == CurveTypes.BoneConduction ? (NodeShape)new Node_BCMaskLeft() : new Node_ACMaskLeft();
                        case 4: return type == CurveTypes.BoneConduction ? (NodeShape)new Node_BCRightNoResponse() : new Node_ACRightNoResponse();
                        case 5: return type == CurveTypes.BoneConduction ? (NodeShape)new Node_BCLeftNoResponse() : new Node_ACLeftNoResponse();
                        case 6: return type == CurveTypes.BoneConduction ? (NodeShape)new Node_BCMaskRightNoResponse() : new Node_ACMaskRightNoResponse();
                        case 7: return type == CurveTypes.BoneConduction ? (NodeShape)new Node_BCMaskLeftNoResponse() : new Node_ACMaskLeftNoResponse();
                    }
                    break;
            }

            return null;
        }

        /// <summary>
        /// Left ear is blue and right ear is red. Any other side value gets black.
        /// </summary>
        public static Brush GetDefaultTextColor(EarSide side)
        {
            switch (side)
            {
                case EarSide.LEFT_EAR: return Brushes.Blue;
                case EarSide.RIGHT_EAR: return Brushes.Red;
                default: return Brushes.Black;
            }
        }

        /// <summary>
        /// Gain curves are coloured by input level; a level with no case, for example anything
        /// other than 50 to 90 dB, breaks out of the switch and falls through to black.
        /// </summary>
        public static Brush GetDefaultCurveStroke(CurveTypes type, InputLevels level, EarSide side)
        {
            switch (type)
            {
                case CurveTypes.Response:
                    return Brushes.DarkSlateGray;

                case CurveTypes.Gain:
                    switch (level)
                    {
                        case InputLevels.DB50: return Brushes.MediumPurple;
                        case InputLevels.DB65: return Brushes.Purple;
                        case InputLevels.DB70: return Brushes.Orange;
                        case InputLevels.DB80: return Brushes.Green;
                        case InputLevels.DB90: return Brushes.MediumSeaGreen;
                    }
                    break;

                case CurveTypes.InSituAirConduction:
                    return _CurveBrushInsitu;

                case CurveTypes.AirConduction:
                case CurveTypes.BoneConduction:
                case CurveTypes.UCL:
                case CurveTypes.MCL:
                case CurveTypes.LDL:
                    // Only the left ear gets blue here, so a right ear or any other side value is
                    // drawn red.
                    return side == EarSide.LEFT_EAR ? Brushes.Blue : Brushes.Red;
            }

            return Brushes.Black;
        }

        public static Brush GetDefaultCurveStroke(CurveTypes type, InputLevels level, EarSide side, ResourceDictionary brandDictionary)
        {
            // The try covers failures of the dictionary lookups, such as a null brandDictionary,
            // by returning black. An entry that exists but is not a Brush makes the cast return
            // null, not black.
            try
            {
                switch (type)
                {
                    case CurveTypes.Response:
                        switch (side)
                        {
                            case EarSide.LEFT_EAR: return brandDictionary["LeftBorderBrush"] as Brush;
                            case EarSide.RIGHT_EAR: return brandDictionary["RightBorderBrush"] as Brush;
                            default: return brandDictionary["DarkAccentSolidBrush"] as Brush;
                        }

                    case CurveTypes.Gain:
                        switch (side)
                        {
                            case EarSide.LEFT_EAR: return brandDictionary["DarkAccentSolidBrush"] as Brush;
                            case EarSide.RIGHT_EAR: return brandDictionary["DarkAccentSolidBrush"] as Brush;
                            default: return brandDictionary["DarkAccentSolidBrush"] as Brush;
                        }

                    case CurveTypes.AirConduction:
                    case CurveTypes.BoneConduction:
                    case CurveTypes.InSituAirConduction:
                    case CurveTypes.RECD:
                    case CurveTypes.REUG:
                        // RECD and REUG are passed on, but the plain overload has no case for
                        // them, so they end up black.
                        return ChartSymbols.GetDefaultCurveStroke(type, level, side);

                    case CurveTypes.MPO:
                    case CurveTypes.DisplayMPO:
                        return Brushes.Red;
                }

                // UCL, MCL and LDL have no case in this overload, so they come out black here,
                // unlike in the plain overload.
                return Brushes.Black;
            }
            catch (Exception)
            {
                return Brushes.Black;
            }
        }

        public static Brush GetACCurveWithCorrectionStroke(ResourceDictionary brandDictionary)
        {
            try
            {
                // Like the branded overload, a lookup failure yields black and an entry that is
                // not a Brush yields null.
                return brandDictionary["DimmedSolidBrush"] as Brush;
            }
            catch (Exception)
            {
                return Brushes.Black;
            }
        }

        /// <summary>
        /// Thicker strokes go with louder input levels. DB50 and any other level use 1.
        /// </summary>
        public static double GetDefaultCurveStrokeThickness(InputLevels level)
        {
            switch (level)
            {
                case InputLevels.DB65: return 2;
                case InputLevels.DB70: return 3;
                case InputLevels.DB80: return 3;
                case InputLevels.DB90: return 4;
            }

            return 1;
        }

        /// <summary>
        /// WPF dash array entries are multiples of the stroke thickness. For DB70, thickness 3 with
        /// 2, 1 gives 6-unit dashes and 3-unit gaps. The default 4, 2, 1, 2 gives a dash-dot
        /// pattern.
        /// </summary>
        public static DoubleCollection GetDefaultCurveStrokeDashArray(CurveTypes type, InputLevels level)
        {
            DoubleCollection result = new DoubleCollection();

            switch (level)
            {
                default:
                    result.Add(4);
                    result.Add(2);
                    result.Add(1);
                    result.Add(2);
                    return result;
                case InputLevels.DB65:
                    result.Add(2);
                    result.Add(2);
                    return result;
                case InputLevels.DB70:
                    result.Add(2);
                    result.Add(1);
                    return result;
                case InputLevels.DB80:
                    result.Add(2);
                    result.Add(1);
                    return result;
                case InputLevels.DB90:
                    result.Add(6);
                    result.Add(2);
                    return result;
            }
        }

        /// <summary>
        /// Trig function to determine the correct x, y combo for
        /// the center of the ac right no response arc
        /// </summary>
        /// <param name="GridScale">The size of the node symbol</param>
        /// <returns>The start point of the no response arrow</returns>
        internal static Point GetACRightNoResponseArcPoint(double GridScale)
        {
            Point result = new Point();

            var RightCirclePntx = (GridScale / 2);
            var RightCirclePntyUpper = (GridScale / 2);

            var RightCircleHypotenuse = (Math.Sqrt(Math.Pow(RightCirclePntx, 2) + Math.Pow(RightCirclePntyUpper, 2)));

            // With r = GridScale / 2, the hypotenuse is r√2, so this distance is r(√2 − 1).
            var DistanceFromRightCircleCenterPoint4YAxisToPoint6 =  RightCircleHypotenuse - RightCirclePntx;

            var DistanceFromRightCircleCenterPoint4XAxisToPoint6 = Math.Sqrt((Math.Pow(DistanceFromRightCircleCenterPoint4YAxisToPoint6, 2))/2);

            // Dividing that distance by √2 gives r − r/√2, so the result lies on the inscribed
            // circle at its lower-left 45° point. With GridScale 10 this gives (1.464, 8.536).
            result.X = DistanceFromRightCircleCenterPoint4XAxisToPoint6;
            result.Y = GridScale - DistanceFromRightCircleCenterPoint4XAxisToPoint6;

            return result;
        }

        /// <summary>
        /// Exposes the same shared in-situ brush that GetDefaultCurveStroke returns.
        /// </summary>
        public static Brush CurveBrushInsitu
        {
            get { return ChartSymbols._CurveBrushInsitu; }
        }
    }
}
