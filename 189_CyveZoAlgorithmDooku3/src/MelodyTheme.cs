/*
 * Melody themes with implicit values 0 to 2, in declaration order.
 */
namespace CyveZo.Algorithm.Dooku3
{
    public enum MelodyTheme
    {
        Theme1,
        Theme2,
        Theme3
    }
}
