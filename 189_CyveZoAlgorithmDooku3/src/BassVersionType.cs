/*
 * Bass versions, with None at 0 and five versions numbered 1 to 5.
 */
namespace CyveZo.Algorithm.Dooku3
{
    public enum BassVersionType
    {
        None = 0,
        Beta = 1,
        Delta = 2,
        Epsilon = 3,
        Zeta = 4,
        Eta = 5
    }
}
