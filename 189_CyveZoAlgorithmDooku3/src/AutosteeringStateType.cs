/*
 * Lists the autosteering states, each with a Description attribute that reflection-based code can
 * read as display text. The two negative values are temporary states used internally, and 0 to 4
 * are the fixed states.
 */
namespace CyveZo.Algorithm.Dooku3
{
    using System.ComponentModel;

    public enum AutosteeringStateType
    {
        /// <summary>
        /// Negative values keep the internal states apart from the fixed ones, which start at 0.
        /// </summary>
        [Description("Temporary (only used internally) control state when Override is True")]
        OVERRULED = -2,

        [Description("Unable to ensure that AS chooses PR (temporary state used by AS algorithm only, when Autosteering Override = True). Applied for fixed fittings modes.")]
        UNSURE = -1,

        [Description("Fixed to Pinna Restoration. Applied for the 'Pinna Restoration' fitting mode.")]
        PR = 0,

        [Description("Fixed to Directionality. Applied for the 'Bass 4/5 Focus' input modes.")]
        DIR = 1,

        [Description("Fixed to Monitor. Applied for the 'Bass 4/5 Monitor' input modes.")]
        MON = 2,

        [Description("Fixed to Focus. Applied for the 'Bass 3/4/5 Focus' input modes.")]
        FOC = 3,

        [Description("Fixed to Directionality Bass-7 state. Applied for the 'Bass 7 BilateralBeamformer' input modes.")]
        DIRETA = 4
    }
}
