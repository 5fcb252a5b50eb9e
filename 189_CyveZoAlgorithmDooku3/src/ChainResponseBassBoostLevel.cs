/*
 * Chain response bass boost levels, from High at 0 to Low at 3.
 */
namespace CyveZo.Algorithm.Dooku3
{
    public enum ChainResponseBassBoostLevel
    {
        High = 0,
        Med = 1,
        Mild = 2,
        Low = 3
    }
}
