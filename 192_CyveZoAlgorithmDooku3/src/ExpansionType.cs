/*
 * Lists expansion settings: off, four plain strengths and three telecoil variants.
 */
namespace CyveZo.Algorithm.Dooku3
{
    public enum ExpansionType
    {
        Off,
        Mild,
        Medium,
        Moderate,
        Strong,
        TelecoilMild,
        TelecoilMedium,
        TelecoilModerate
    }
}
