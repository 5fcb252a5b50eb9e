using System;

namespace CyveZo.Ratatosk.Product
{
    /// <summary>
    /// Declares a trigger for other blackboard elements to execute.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class TriggerAttribute : Attribute
    {
        /// <summary>
        /// The name of the property which should cause these trigger actions to execute.
        /// </summary>
        public string PropertyName { get; private set; }

        /// <summary>
        /// Constructs a new instance of TriggerAttribute.
        /// </summary>
        /// <param name="propertyName"></param>
        public TriggerAttribute(string propertyName)
        {
            // An empty or null name is rejected when the attribute is built, so a bad name fails
            // on reflection, not later at trigger lookup.
            if (string.IsNullOrEmpty(propertyName))
                throw new ArgumentException("Property name cannot be empty", "propertyName");

            PropertyName = propertyName;
        }
    }
}
