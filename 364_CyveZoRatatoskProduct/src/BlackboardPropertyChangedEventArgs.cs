/*
 * Carries the changed BlackboardProperty to OnPropertyChanged subscribers; RaiseChangeEvent
 * creates one instance per notification.
 */
using System;

namespace CyveZo.Ratatosk.Product
{
    /// <summary>
    /// Contains arguments passed to the event BlackboardProperty.OnPropertyChanged event.
    /// </summary>
    public class BlackboardPropertyChangedEventArgs : EventArgs
    {
        private BlackboardProperty property;

        public BlackboardPropertyChangedEventArgs(BlackboardProperty property)
        {
            // A null property is rejected here, so handlers always receive a non-null Property.
            if (property == null)
            {
                throw new ArgumentNullException("property");
            }

            this.property = property;
        }

        public BlackboardProperty Property
        {
            get => property;
        }
    }
}
