/*
 * Registers the firmware encoder for the AudioBandwidth and ShapingFilterCoefficients model-data
 * properties and delegates to the encoder in ShapingFilter, so both produce the same
 * shaping_scales, shaping_b_coef and shaping_a_coef variables. The class also declares an int
 * property EmptyModelData.ShapingFilterRecipe that defaults to 0.
 */
using CyveZo.Algorithm.Core;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Product;
using System.Collections.Generic;

namespace CyveZo.Algorithm.Dooku1
{
    /// <summary>
    /// "ShapingFilterCoefficients" is the name as written here.
    /// </summary>
    [ModelDataProperties("AudioBandwidth", "ShapingFilterCoefficients")]
    [Property("EmptyModelData.ShapingFilterRecipe", typeof(int), DefaultValue = 0)]
    public class ShapingFilterRecipe : BlackboardComponent
    {
        [PropertyEncoder("AudioBandwidth", "ShapingFilterCoefficients")]
        [NotForPreset]
        public static IEnumerable<FirmwareVariable> ShapingFilterCoefficientEncoder(string audioBandwidth, ShapingCoefficients[] shapingFilterCoefficients)
        {
            return ShapingFilter.ShapingFilterCoefficientEncoder(audioBandwidth, shapingFilterCoefficients);
        }
    }
}
