using System;

namespace CyveZo.Fuse.UI.CustomControls
{
    /// <summary>Event argument class for DiscreteChange event</summary>
    public class DiscreteChangeEventArgs : EventArgs
    {
        /// <summary>Constructor</summary>
        public DiscreteChangeEventArgs(double oldValue, double newValue, bool isUserChange)
        {
            // IsUserChange is false for changes made in code, which lets handlers skip those
            // changes and react only to user input.
            this.OldValue = oldValue;
            this.NewValue = newValue;
            this.IsUserChange = isUserChange;
        }

        /// <summary>
        /// Property returns the associated value of the value bar which was
        /// being modified by the user, prior to the change
        /// </summary>
        public double OldValue { get; private set; }

        /// <summary>Property returns the new value of the value bar being modified by the user</summary>
        public double NewValue { get; private set; }

        /// <summary>
        /// Property returns true, if the change occured because the user changed the value, set it to false otherwise.
        /// </summary>
        public bool IsUserChange { get; private set; }
    }
}
