using System;
using System.Collections.Generic;

namespace CyveZo.Ratatosk.Product
{
    /// <summary>
    /// Contains the arguments that describe the change to a value domain.
    /// </summary>
    public class ValueDomainChangedEventArgs : EventArgs
    {
        /// <summary>The name of the object whose value domain has been changed.</summary>
        public string PropertyName { get; private set; }

        /// <summary>The new value domain.</summary>
        public IEnumerable<string> ValueDomain { get; private set; }

        /// <summary>
        /// Constructs an instance of <see cref="ValueDomainChangedEventArgs"/>.
        /// </summary>
        /// <param name="propertyName">Name of object whose value domain has been changed.</param>
        /// <param name="newDomain">The new value domain.</param>
        public ValueDomainChangedEventArgs(string propertyName, IEnumerable<string> newDomain)
        {
            // Neither argument is checked; handlers must allow for null.
            PropertyName = propertyName;
            ValueDomain = newDomain;
        }
    }
}
