using System.Windows.Media;
using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.UI.CustomControls.CounselingHLSim.Print
{
    public class AudiogramSymbolGetter
    {
		/// <summary>
		/// Symbols carry the ear's stroke (input level plays no part for them); null is passed through when no symbol
		/// exists.
		/// </summary>
		public static NodeShape GetACSymbol(EarSide side)
		{
			return GetSymbol(side, CurveTypes.AirConduction);
		}

		public static NodeShape GetBCSymbol(EarSide side)
		{
			return GetSymbol(side, CurveTypes.BoneConduction);
		}

		public static NodeShape GetUCLSymbol(EarSide side)
		{
			return GetSymbol(side, CurveTypes.UCL);
		}

		public static NodeShape GetInsituACSymbol(EarSide side)
		{
			return GetSymbol(side, CurveTypes.InSituAirConduction);
		}

		public static NodeShape GetInSituUCLSymbol(EarSide side)
		{
			// Shares the UCL curve type, so in-situ UCL prints with the same symbol as
			// conventional UCL.
			return GetSymbol(side, CurveTypes.UCL);
		}

        public static Brush GetEarSideColor(EarSide side)
        {
            return ChartSymbols.GetDefaultTextColor(side);
        }


		private static NodeShape GetSymbol(EarSide side, CurveTypes type)
		{
			NodeShape symbol = ChartSymbols.GetChartNodeSymbol(type, side);

			if (symbol != null)
			{
				symbol.Stroke = ChartSymbols.GetDefaultCurveStroke(type, InputLevels.Undefined, side);
			}

			return symbol;
		}
    }
}
