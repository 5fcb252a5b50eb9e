/*
 * Event data that pairs one blackboard component with a flag saying whether adding it was
 * requested; the constructor sets both, and they stay fixed afterward.
 */
using System;

namespace CyveZo.Ratatosk.Product
{
    internal class BlackboardChangedEventArgs : EventArgs
    {
        internal BlackboardComponent BlackboardComponent { get; private set; }
        internal Boolean AddRequested { get; private set; }

        /// <summary>
        /// Private, so callers must supply both the component and the flag.
        /// </summary>
        private BlackboardChangedEventArgs() { }
        internal BlackboardChangedEventArgs(BlackboardComponent component, Boolean doAdd) : this()
        {
            BlackboardComponent = component;
            AddRequested = doAdd;
        }
    }
}
