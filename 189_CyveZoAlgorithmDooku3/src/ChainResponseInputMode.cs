/*
 * Chain response input modes: Front, Rear and Mie, numbered 0 to 2.
 */
namespace CyveZo.Algorithm.Dooku3
{
    public enum ChainResponseInputMode
    {
        Front = 0,
        Rear = 1,
        Mie = 2
    }
}
