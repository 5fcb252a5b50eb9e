/*
 * Produces a safe MPO curve from a fixed lookup table keyed by threshold in steps of 5 from 0 to
 * 120, each row holding six values laid against FittingRuleConstants.SafeMPOFrequencies in order.
 * GetSafeMPOCurve takes each air-conduction threshold of the audiogram, truncates it to a multiple
 * of 5 and clamps it to the table range. It then reads that row's value for the frequency. A
 * zero-dB audiogram uses the 60 row for every frequency instead, and a null audiogram yields null.
 */
using System.Collections.Generic;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DomainSupport;

namespace CyveZo.Fuse.FittingRules
{
	internal class SafeMPOCalculator
	{
		/// <summary>
		/// Key of the row used for zero-dB audiograms; it is also an ordinary row of the table.
		/// </summary>
		const int ThresoldToGenerateSafeMPO = 60;

		private static Dictionary<int, double[]> _SafeMPOConstants;

		/// <summary>
		/// Built once on first access and reused afterwards. GetCurveForThresold reads the backing
		/// field directly, which relies on its ContainsKey call through this property having run
		/// first.
		/// </summary>
		public static Dictionary<int, double[]> SafeMPOConstants
		{
			get
			{
				if (_SafeMPOConstants == null)
				{
					//Initialize SafeMPOConstants

					_SafeMPOConstants = new Dictionary<int, double[]>();

					_SafeMPOConstants.Add(0, new double[] { 95, 96, 95, 98, 100, 100 });
					_SafeMPOConstants.Add(5, new double[] { 95, 97, 96, 100, 101, 101 });
					_SafeMPOConstants.Add(10, new double[] { 96, 97, 98, 101, 102, 102 });
					_SafeMPOConstants.Add(15, new double[] { 96, 98, 99, 102, 103, 103 });
					_SafeMPOConstants.Add(20, new double[] { 96, 99, 101, 104, 104, 104 });
					_SafeMPOConstants.Add(25, new double[] { 97, 101, 102, 105, 106, 106 });
					_SafeMPOConstants.Add(30, new double[] { 97, 102, 104, 107, 107, 107 });
					_SafeMPOConstants.Add(35, new double[] { 98, 103, 105, 108, 108, 108 });
					_SafeMPOConstants.Add(40, new double[] { 99, 105, 107, 109, 109, 109 });
					_SafeMPOConstants.Add(45, new double[] { 100, 106, 108, 111, 110, 110 });
					_SafeMPOConstants.Add(50, new double[] { 101, 108, 110, 112, 112, 112 });
					_SafeMPOConstants.Add(55, new double[] { 103, 109, 111, 113, 113, 113 });
					_SafeMPOConstants.Add(ThresoldToGenerateSafeMPO, new double[] { 104, 110, 113, 115, 114, 114 });
					_SafeMPOConstants.Add(65, new double[] { 107, 114, 115, 117, 117, 117 });
					_SafeMPOConstants.Add(70, new double[] { 111, 117, 118, 120, 119, 119 });
					_SafeMPOConstants.Add(75, new double[] { 115, 120, 121, 122, 122, 122 });
					_SafeMPOConstants.Add(80, new double[] { 118, 124, 123, 125, 124, 124 });
					_SafeMPOConstants.Add(85, new double[] { 122, 127, 126, 128, 127, 127 });
					_SafeMPOConstants.Add(90, new double[] { 125, 131, 128, 130, 129, 129 });
					_SafeMPOConstants.Add(95, new double[] { 129, 134, 131, 133, 132, 132 });
					_SafeMPOConstants.Add(100, new double[] { 132, 137, 134, 135, 135, 135 });
					_SafeMPOConstants.Add(105, new double[] { 136, 141, 136, 138, 137, 137 });
					_SafeMPOConstants.Add(110, new double[] { 139, 144, 139, 141, 143, 143 });
					_SafeMPOConstants.Add(115, new double[] { 143, 147, 142, 143, 142, 142 });
					_SafeMPOConstants.Add(120, new double[] { 147, 151, 144, 146, 145, 145 });

				}

				return _SafeMPOConstants;
			}

		}

		/// <summary>
		/// Returns null for any key not in the table, such as 47. Otherwise it pairs the row's
		/// values with SafeMPOFrequencies by position.
		/// </summary>
		public static SysCurve GetCurveForThresold(int thresold)
		{
			SysCurve curve = null;

			if (SafeMPOConstants.ContainsKey(thresold))
			{
				curve = new SysCurve();

				double[] values = _SafeMPOConstants[thresold];

				int i = 0;
				foreach (double freq in FittingRuleConstants.SafeMPOFrequencies)
				{
					var cpt = new SysCurvePoint(freq, values[i++]);
					curve.Pairs.Add(freq, cpt);

				}
			}

			return curve;
		}

		/// <summary>
		/// Clamps the threshold to 0..120 but does not round it, so 125 reads the 120 row, while 47
		/// finds no row and returns the default of 100.
		/// </summary>
		public static double GetSafeMPOValueForThresold(int thresold, double freq)
		{
			double returnValue = 100;

			int newThresold = thresold;

			if (thresold > 120)
			{
				newThresold = 120;
			}

			if (thresold < 0)
			{
				newThresold = 0;
			}

			SysCurve curveForThresold = GetCurveForThresold(newThresold);

			if (curveForThresold != null)
			{
				returnValue = curveForThresold[freq];
			}

			return returnValue;
		}

		/// <summary>
		/// Both branches build a curve over FittingRuleConstants.TargetFrequencies.
		/// </summary>
		public static SysCurve GetSafeMPOCurve(Audiogram audiogram)
		{
			SysCurve safeMpoLimitationCurve = null;

			if (audiogram != null)
			{
				if (audiogram.IsZeroDBAudiogram())
				{
					// At 0 dB the 60 dB values are used for every frequency
					safeMpoLimitationCurve = new SysCurve(FittingRuleConstants.TargetFrequencies, CurveTypes.MPO);

					SysCurve curveForThreshold = GetCurveForThresold(ThresoldToGenerateSafeMPO);

					foreach (double freq in curveForThreshold.AssignedFrequencies)
					{
						safeMpoLimitationCurve[freq] = curveForThreshold[freq];
					}

					safeMpoLimitationCurve.Prepare();
				}
				else
				{
					safeMpoLimitationCurve = new SysCurve(FittingRuleConstants.TargetFrequencies, CurveTypes.MPO, InputLevels.DB50, 100);
					SysCurve ac = audiogram.AirConduction.Clone();
					// Integer division truncates toward zero: 47.8 becomes 47 and then 45, while
					// -7 becomes -5, which GetSafeMPOValueForThresold then raises to 0.
					foreach (double freq in FittingRuleConstants.TargetFrequencies)
					{
						/// The / 5 * 5 below truncates to a multiple of 5
						double value = SafeMPOCalculator.GetSafeMPOValueForThresold((int)ac[freq] / 5 * 5, freq);
						safeMpoLimitationCurve[freq] = value;
					}
				}
			}

			return safeMpoLimitationCurve;
		}
	}
}
