/*
 * Four progress states, numbered 0 to 3 in declaration order.
 */
namespace CyveZo.Algorithm.Dooku3
{
    public enum ProgressState
    {
        Stopped,
        Started,
        AlmostFinish,
        Finish
    }
}
