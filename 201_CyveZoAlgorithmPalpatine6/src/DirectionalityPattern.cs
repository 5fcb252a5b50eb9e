/*
 * Maps an input-mode name to two string settings: a Pattern1 or Pattern2 choice, and a better-ear
 * strategy pattern picked from the mode and the bass-boost level. Both methods are static, share
 * no state and return only through out parameters.
 */
namespace CyveZo.Algorithm.Palpatine6
{
	using CyveZo.Ratatosk.Product;
	using System;

	public class DirectionalityPattern : BlackboardComponent
	{
		public static void CalculateDirectionalityPattern(string inputMode, out string directionality_Pattern)
		{
			// Pattern2 is the fallback for any parsed mode the switch does not list.
			DirectionalityPatternType dirpatType = DirectionalityPatternType.Pattern2;
			// Enum.Parse is case-sensitive here and throws on a null or unknown name, leaving the
			// out value unassigned.
			InputModeType inputModeType = (InputModeType)Enum.Parse(typeof(InputModeType), inputMode);

			switch (inputModeType)
			{
				case InputModeType.Omni:
				case InputModeType.Directional:
				case InputModeType.HighPerformanceOmni:
				case InputModeType.HighPerformanceDirectional:
				case InputModeType.UltraHighPerformanceOmni:
				case InputModeType.UltraHighPerformanceDirectional:
				case InputModeType.BetterEarOmni:
				case InputModeType.BetterEarHighPerformanceOmni:
				case InputModeType.BetterEarHighPerformanceDirectional:
					dirpatType = DirectionalityPatternType.Pattern1;
					break;
			}

			// Returns the member name, e.g. "Omni" gives "Pattern1".
			directionality_Pattern = dirpatType.ToString();
		}

		public static void BetterEarStrategyTransform(string inputMode, string directionality_BassboostLevel, out string directionality_BetterEarStrategyPatterns)
		{
			// "BesMhighBB" is default pattern. It never has to be set.

			string tmpBetterEarStrategyPatterns = "BesMhighBB";
			// Only the two better-ear omni modes choose a variant; any other mode keeps the
			// default.
			switch (InputModeTypeConverter.ConvertToInputMode(inputMode))
			{
				case InputModeType.BetterEarOmni:
					{
						// There is no "High" case here, so "High" or any unmatched level keeps the
						// default.
						switch (directionality_BassboostLevel)
						{
							case "Medium":
								tmpBetterEarStrategyPatterns = "BesMmedBB";
								break;
							case "Mild":
								tmpBetterEarStrategyPatterns = "BesMmildBB";
								break;
							case "Low":
								tmpBetterEarStrategyPatterns = "BesMlowBB";
								break;
						}
					}
					break;
				case InputModeType.BetterEarHighPerformanceOmni:
					{
						// Unlike the branch above, "High" here gives its own pattern.
						switch (directionality_BassboostLevel)
						{
							case "High":
								tmpBetterEarStrategyPatterns = "BesFhighBB";
								break;
							case "Medium":
								tmpBetterEarStrategyPatterns = "BesFmedBB";
								break;
							case "Mild":
								tmpBetterEarStrategyPatterns = "BesFmildBB";
								break;
							case "Low":
								tmpBetterEarStrategyPatterns = "BesFlowBB";
								break;
						}
					}
					break;
			}

			directionality_BetterEarStrategyPatterns = tmpBetterEarStrategyPatterns;
		}
	}
}
