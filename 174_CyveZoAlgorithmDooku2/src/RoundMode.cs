/*
 * Defines two rounding modes: None as 0 and Normal as 1.
 */
namespace CyveZo.Algorithm.Dooku2
{
    public enum RoundMode
    {
        None = 0,
        Normal = 1
    }
}
