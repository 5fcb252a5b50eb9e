using System;

namespace CyveZo.Fuse2.StateMachineCore
{
    /// <summary>
    /// Marks a state as a milestone (super state) of its flow; the number orders the milestones
    /// within the flow.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class MilestoneAttribute : Attribute
    {
        public MilestoneAttribute(int order)
        {
            Order = order;
        }

        public int Order { get; }
    }
}
