/*
 * One edge to a target state type, with guard conditions and a sort order.
 */
using System;
using System.Threading.Tasks;

namespace DRANOZA.Web.Machine;

public class StateTransition(int order) : IComparable<StateTransition>
{
    private int _Order = order;

    public StateTransition() : this(0)
    {
    }

    public static Func<bool> Always => () => true;

    public Type State { get; set; } = null!;
    public Func<bool>? Condition { get; set; }
    public Func<Task<bool>>? AsyncCondition { get; set; }
    public bool IsReentrant { get; set; }
    public bool IsActive { get; set; } = true;

    public int CompareTo(StateTransition? other)
    {
        // Lower orders sort first; equal orders compare as equal, so a SortedSet keeps only one of
        // them.
        return _Order.CompareTo(other?._Order);
    }
}
