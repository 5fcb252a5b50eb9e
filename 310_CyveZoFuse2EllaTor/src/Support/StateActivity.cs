/*
 * Describes an action attached to a state, with flags for when it runs. The delegate is held
 * through Prism's DelegateReference, so its target is held weakly unless ShouldKeepSourceAlive is
 * true. Equality and hashing follow the delegate while it is alive.
 */
using System;

namespace CyveZo.Fuse2.EllaTor.Support
{
    using global::Prism.Events;

    public class StateActivity : ICloneable
    {
        private DelegateReference _ActionReference;

        internal bool IsAsync { get; set; }

        internal bool IsSingleActivity { get; set; }
                
        internal Type State { get; set; }

        internal Action Action 
        {
            get 
            { 
                // Once a weakly held target has been collected, this returns null.
                return _ActionReference?.Target as Action; 
            }
            set 
            { 
                // ShouldKeepSourceAlive is read at the moment of assignment, so it has to be set
                // before Action, as the initializer in Clone does.
                _ActionReference = new DelegateReference(value, this.ShouldKeepSourceAlive); 
            }
        }

        internal bool ShouldKeepSourceAlive { get; set; }

        internal bool IsPerformedOnStateEntry { get; set; }
        internal bool IsPerformedOnStateExit { get; set; }

        internal bool IsPerformedBeforeActionPerformed { get; set; }
        internal bool IsPerformedAfterStateEntry { get; set; }

        public override bool Equals(object obj)
        {
            // The argument is compared with the Action delegate, or with the Action and State of another
            // StateActivity, so a clone bound to another state is not equal.
            // Without a live action, nothing is equal to this activity.
            if (obj is StateActivity other)
            {
                return (Action?.Equals(other.Action) ?? false) && State == other.State;
            }

            return Action?.Equals(obj) ?? false;
        }

        public override int GetHashCode()
        {
            // With no live action, the product is null and the object's default hash is used.
            // Otherwise the result is the delegate's hash times 31.
            int? dynamicCode = Action?.GetHashCode() * 31;

            return dynamicCode ?? base.GetHashCode();
        }

        public override string ToString()
        {
            return $"Activity for {State}";
        }

        /// <summary>
        /// Only these four members are copied, so IsAsync and the IsPerformed flags of the clone
        /// start as false.
        /// </summary>
        public object Clone()
        {
            return new StateActivity
            {
                ShouldKeepSourceAlive = this.ShouldKeepSourceAlive,
                Action = Action,
                State = this.State,
                IsSingleActivity = this.IsSingleActivity
            };
        }
    }
}
