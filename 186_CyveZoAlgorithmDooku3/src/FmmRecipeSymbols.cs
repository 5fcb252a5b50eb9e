/*
 * Collects fixed string symbols as public constants so every caller uses one spelling; since they
 * are const, their values are compiled into each calling assembly, and changing one needs those
 * callers rebuilt.
 */
namespace CyveZo.Algorithm.Dooku3
{
    /// <summary>
    /// Static and holding only const strings, so it keeps no state and needs no setup.
    /// </summary>
    public static class FmmRecipeSymbols
    {
        public const string FrmFilterCoefficients = "frm_filter";
        public const string FrmFilterCoefficientsDiv2 = "frm_filter_div2";
        public const string RearFmmFilterCoefficients = "fmm_filter_rear";
        public const string Ch3FmmFilterCoefficients = "fmm_filter_ch3";
        public const string DirectFmmFilterCoefficients = "fmm_filter_direct";
        public const string NumberOfTaps = "fmm_nrnumtaps_pc";
        public const string RearSetup = "fmm_filter_setup";
        public const string FrontSetup = "frm_filter_setup";
        public const string FrontCoefficientsAddress = "p_frm_coeff";
        public const string RearCoefficientsAddress = "p_fmm_coeff_rear";
        public const string Ch3CoefficientsAddress = "p_fmm_coeff_ch3";
        public const string ForceDirectFrmFilter = "frm_force_direct";
    }
}
