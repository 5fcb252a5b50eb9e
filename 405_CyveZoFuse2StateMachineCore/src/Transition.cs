using System;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.StateMachineCore
{
    /// <summary>
    /// A way out of a state: to <see cref="State"/> when its condition holds. A state tries its
    /// active transitions in the order of their numbers; a transition taken is no longer active.
    /// </summary>
    public class Transition : IComparable<Transition>
    {
        /// <summary>
        /// A condition that always holds.
        /// </summary>
        public static readonly Func<bool> Always = () => true;

        public Transition()
        {
        }

        public Transition(int order)
        {
            Order = order;
        }

        public int Order { get; }

        public Func<bool> Condition { get; set; }

        public Func<Task<bool>> AsyncCondition { get; set; }

        public Type State { get; set; }

        public string TrailLog { get; set; }

        public bool IsActive { get; set; } = true;

        /// <summary>
        /// Set by the states that build the transition; no runner of this core reads it.
        /// </summary>
        public bool ShouldReEvaluationCondition { get; set; } = true;

        /// <summary>
        /// Whether the transition can be taken now: both conditions given must hold, and one must be given.
        /// </summary>
        public async Task<bool> CanTransit()
        {
            if (Condition == null && AsyncCondition == null)
            {
                return false;
            }

            return (Condition == null || Condition()) && (AsyncCondition == null || await AsyncCondition().ConfigureAwait(false));
        }

        public int CompareTo(Transition other)
        {
            return other == null ? 1 : Order.CompareTo(other.Order);
        }
    }
}
