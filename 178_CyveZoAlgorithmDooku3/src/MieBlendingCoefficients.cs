/*
 * Holds one band's four filter coefficient sets: beam and Mie, each for attack and release.
 */
namespace CyveZo.Algorithm.Dooku3
{
    public class MieBlendingCoefficients
    {
        public FilterCoefficients BeamAttack;
        public FilterCoefficients MieAttack;
        public FilterCoefficients BeamRelease;
        public FilterCoefficients MieRelease;
    }
}
