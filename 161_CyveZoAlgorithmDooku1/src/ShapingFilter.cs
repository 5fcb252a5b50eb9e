/*
 * Declares the shared, configuration-sourced "ShapingFilterCoefficients" property with its custom
 * serializer and default value, and provides extension accessors for it on the blackboard property
 * dictionary. It validates every entry and encodes the entry that matches an audio bandwidth into
 * firmware variables. Each validator throws PropertyValidationException as soon as any entry
 * fails, so an empty array passes all four.
 */
using CyveZo.Algorithm.Core;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Product;
using System.Collections.Generic;
using System.Linq;

namespace CyveZo.Algorithm.Dooku1
{
    public static class ShapingFilterPropertyExtension
    {
        /// <summary>
        /// Reads and writes under the same key that the Property attribute below declares, so both
        /// accessors must keep that string identical to it.
        /// </summary>
        public static ShapingCoefficients[] GetShapingFilterCoefficients(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return BlackboardPropertyExtension.GetValue<ShapingCoefficients[]>(blackboardProperties, "ShapingFilterCoefficients");
        }

        public static void SetShapingFilterCoefficients(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, ShapingCoefficients[] value)
        {
            BlackboardPropertyExtension.SetValue<ShapingCoefficients[]>(blackboardProperties, "ShapingFilterCoefficients", value);
        }
    }

    [Property("ShapingFilterCoefficients", typeof(ShapingCoefficients[]), IsShared = true, FromConfiguration = true, CustomSerializerType = typeof(ShapingCoefficientsSerializer), DefaultValue = "{6kHz; {-1;[773146 3865732 7731463 7731463 3865732 773146 ]};{1;[ 4194304 3139655 3479940 1160017 363994 32431]};1,7kHz; {-1;[716654 3583272 7166544 7166544 3583272 716654 ]};{1;[ 4194304 7120892 6918136 3556110 1021465 122035]};2,8kHz; {0; [623484 3117418 6234835 6234835 3117418 623484 ]};{2;[ 2097152 5566863 6597430 4142947 1361730 185350]};2,9kHz; {1; [521795 2608975 5217950 5217950 2608975 521795 ]};{3;[ 1048576 3796132 5647614 4288919 1656541 259657]};2,10kHz;{1; [685268 3398621 6769748 6769748 3398621 685268 ]};{3;[ 1048576 4317207 7207474 6087871 2598308 447838]};2 }")]
    public class ShapingFilter : BlackboardComponent
    {
		[PropertyValidator("ShapingFilterCoefficients")]
		public static void ValidateSymmetryInCoefficients(ShapingCoefficients[] shapingFilterCoefficients)
		{
			// Only the B filter is checked for symmetry; A is not.
			if (shapingFilterCoefficients.Any((ShapingCoefficients sc) => !sc.B.IsSymmetry()))
			{
				throw new PropertyValidationException("Shaping Filter: FIR coefficients must have even symmetry");
			}
		}

		[PropertyValidator("ShapingFilterCoefficients")]
		public static void ValidateRangeOfCoefficients(ShapingCoefficients[] shapingFilterCoefficients)
		{
			// Uses Filter.IsInRange, which accepts values from 0 to 2^24 - 1.
			if (shapingFilterCoefficients.Any((ShapingCoefficients sc) => !sc.B.IsInRange() || !sc.A.IsInRange()))
			{
				throw new PropertyValidationException("Shaping Filter: Coefficients out of range (24 bit signed expected)");
			}
		}

		[PropertyValidator("ShapingFilterCoefficients")]
		public static void ValidateStabilityOfCoefficients(ShapingCoefficients[] shapingFilterCoefficients)
		{
			// Stability is judged on the A filter only, from its real-valued coefficients.
			if (shapingFilterCoefficients.Any((ShapingCoefficients sc) => !sc.A.IsStable()))
			{
				throw new PropertyValidationException("Shaping Filter: The filter must be stable");
			}
		}

		[PropertyValidator("ShapingFilterCoefficients")]
		public static void ValidateAmountOfCoefficients(ShapingCoefficients[] shapingFilterCoefficients)
		{
			if (shapingFilterCoefficients.Any((ShapingCoefficients sc) => !sc.A.IsCorrectNumberOfCoefficients() || !sc.B.IsCorrectNumberOfCoefficients()))
			{
				throw new PropertyValidationException("Shaping Filter: Exactly 6 filter coefficients for both FIR and IIR must be provided");
			}
		}

		public static IEnumerable<FirmwareVariable> ShapingFilterCoefficientEncoder(string audioBandwidth, ShapingCoefficients[] shapingFilterCoefficients)
		{
			// SingleOrDefault throws when two entries share the bandwidth. When nothing matches,
			// coefficients is null and the next line throws.
			var coefficients = shapingFilterCoefficients.SingleOrDefault(s => s.Bandwidth == audioBandwidth);
			var output = new List<FirmwareVariable>();
			List<int> tmpList = new List<int> { coefficients.B.Scaling, coefficients.A.Scaling, coefficients.ScalingOut };
			output.Add(new FirmwareVariable("shaping_scales", tmpList.ToArray()));
			// Only the first three B values are sent, because with six symmetric values the other
			// three mirror them; for the 6kHz default these are 773146 3865732 7731463.
			output.Add(new FirmwareVariable("shaping_b_coef", coefficients.B.FixedPointCoefficients.Take(3).ToArray()));
			// The leading A value is dropped, which leaves five values; for the 6kHz default these
			// start at 3139655.
			output.Add(new FirmwareVariable("shaping_a_coef", coefficients.A.FixedPointCoefficients.Skip(1).ToArray()));
			return output;
		}
	}
}
