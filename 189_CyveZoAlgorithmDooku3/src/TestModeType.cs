/*
 * Test modes with implicit values 0 to 10 in declaration order. TestModeSetups keys its table by
 * these values, and every member except Off has a Display name.
 */
namespace CyveZo.Algorithm.Dooku3
{
    using System.ComponentModel.DataAnnotations;

    /// <summary>
    /// Test mode types.
    /// <para> Disables all other sides of operation </para>
    /// </summary>
    public enum TestModeType
    {
        /// <summary>
        /// Off is 0, the default value of the type, and its setup is the only one that does not
        /// overrule.
        /// </summary>
        Off,

        [Display(Name = "Bypass Bass45 Fitting Mode Monaural")]
        BypassFittingModeMonaural,

        [Display(Name = "Bypass Bass45 Fitting Mode Bilateral")]
        BypassFittingModeBilateral,

        [Display(Name = "Static Pinna Restoration")]
        StaticPinnaRestoration,

        [Display(Name = "Static Directionality")]
        StaticDirectionality,

        [Display(Name = "Static Monitor")]
        StaticMonitor,

        [Display(Name = "Static Focus")]
        StaticFocus,

        [Display(Name = "Static Monitor Fixed Bilateral Mixing")]
        StaticMonitorFixedBilateralMixing,

        [Display(Name = "Static Directionality Fixed Bilateral Mixing")]
        StaticDirectionalityFixedBilateralMixing,

        [Display(Name = "Fixed Bilateral Mixing")]
        FixedBilateralMixing,

        /// <summary>
        /// The Display name differs from the member name. ConvertToTestMode matches member names
        /// only, so the display text does not parse.
        /// </summary>
        [Display(Name = "Static Bass7 with Fixed Bilateral Mixing")]
        StaticBass7DirectionalityFixedBilateralMixing
    }
}
