using System.Windows.Media;
using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.UI.CustomControls.CounselingHLSim.Print
{
    public class AudiogramSymbolGetter
    {
		/// <summary>
		/// Symbols carry the ear's stroke at input level 55; null is passed through when no symbol
		/// exists.
		/// </summary>
		public static NodeShape GetACSymbol(EarSide side)
		{
			return GetSymbol(side, CurveTypes.Conventional);
		}

		public static NodeShape GetBCSymbol(EarSide side)
		{
			return GetSymbol(side, CurveTypes.Bone);
		}

		public static NodeShape GetUCLSymbol(EarSide side)
		{
			return GetSymbol(side, CurveTypes.Discomfort);
		}

		public static NodeShape GetInsituACSymbol(EarSide side)
		{
			// In-situ AC is drawn with the SpeechInNoise curve type's symbol.
			return GetSymbol(side, CurveTypes.SpeechInNoise);
		}

		public static NodeShape GetInSituUCLSymbol(EarSide side)
		{
			// Shares the Discomfort curve type, so in-situ UCL prints with the same symbol as
			// conventional UCL.
			return GetSymbol(side, CurveTypes.Discomfort);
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
				symbol.Stroke = ChartSymbols.GetDefaultCurveStroke(type, InputLevels.Level_55, side);
			}

			return symbol;
		}
    }
}
