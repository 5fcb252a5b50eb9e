using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace CyveZo.Ratatosk.Product
{
    /// <summary>
    /// Describes a dynamic value domain. Depending on one or more other properties, the possible values for a 
    /// property are modified.
    /// </summary>
    public class ValueDomainCoordinator : IComparable<ValueDomainCoordinator>
    {
        /// <summary>
        /// Null for instances built by the protected constructor, so Invoke needs a method set by
        /// the reflection constructor or copied by Clone.
        /// </summary>
        private MethodInfo method;

        internal BlackboardComponent Parent;

        /// <summary>
        /// A unique identity which persists across clonings.
        /// </summary>
        protected Guid identity;

        /// <summary>
        /// The name of the property whose possible values should be coordinated.
        /// </summary>
        [ConfigurationProperty()]
        public string PropertyName { get; protected set; }

        /// <summary>The names of the dependent properties.</summary>
        public string[] DependentProperties { get; protected set; }

        /// <summary>The containing blackboard.</summary>
        public Blackboard Blackboard { get; internal set; }

        /// <summary>
        /// Specifies whether the instance is a clone, in which case it can not be cloned.
        /// </summary>
        internal bool IsClone { get; private set; }

        /// <summary>
        /// Asserts that a method represents a value domain coordinator.
        /// </summary>
        /// <param name="method">The method to check.</param>
        /// <returns>True if the method is a value domain coordinator.</returns>
        internal static bool IsCoordinator(MethodInfo method)
        {
            // Methods that carry this attribute but also count as an encoder, decoder or validator
            // are not treated as coordinators.
            return method.IsPublic && method.IsStatic
                                   && Attribute.IsDefined(method, typeof(ValueDomainCoordinatorAttribute))
                                   && !PropertyEncoder.IsEncoder(method)
                                   && !PropertyDecoder.IsDecoder(method)
                                   && !PropertyValidator.IsValidator(method);
        }

        /// <summary>
        /// A unique identity which persists across clonings.
        /// </summary>
        internal Guid Identity { get { return identity; } set { identity = value; } }

        /// <summary>
        /// Constructor for Nhibernate.
        /// </summary>
        protected ValueDomainCoordinator()
        {
            Identity = Guid.NewGuid();
        }

        /// <summary>
        /// The method must carry ValueDomainCoordinatorAttribute; otherwise indexing [0] throws
        /// IndexOutOfRangeException.
        /// </summary>
        internal ValueDomainCoordinator(MethodInfo method)
            : this()
        {
            this.method = method;

            // Update the attribute metadata.
            var attrib = (ValueDomainCoordinatorAttribute)method.GetCustomAttributes(typeof(ValueDomainCoordinatorAttribute), false)[0];
            PropertyName = attrib.PropertyName;
            DependentProperties = attrib.DependentProperties;
        }

        /// <summary>
        /// Invokes the value domain coordinator in order to
        /// change the value domain of the dependent properties.
        /// </summary>
        public virtual void Invoke()
        {
            // Also runs when only the "Actual"-prefixed property exists; the new domain is still
            // applied under PropertyName.
            if (!Blackboard.Properties.ContainsKey(PropertyName) && !Blackboard.Properties.ContainsKey("Actual" + PropertyName))
                return;

            // We don't set the dependent properties, because the value domains will
            // change several times while building the value domains for these, thus creating an infinite loop
            if (DependentProperties.Any(p => !Blackboard.Properties.ContainsKey(p)))
                return;

            // Collect the current values of the dependent properties and pass these to the method.
            var values = DependentProperties.Select(p => Blackboard.Properties[p].Value).ToArray();
            // Arguments are passed positionally in DependentProperties order, so the method's
            // parameters must follow the attribute's order after the first name. The result must
            // be IEnumerable<string> or the cast throws.
            var newDomain = (IEnumerable<string>)method.Invoke(null, values);

            RaiseDomainChanged(newDomain);
        }

        /// <summary>
        /// Raises the domain changed event.
        /// </summary>
        /// <param name="newDomain">The new value domain.</param>
        protected void RaiseDomainChanged(IEnumerable<string> newDomain)
        {
            Blackboard.ChangeValueDomain(PropertyName, newDomain);
        }

        /// <summary>
        /// Creates a clone of the instance.
        /// </summary>
        /// <returns>The cloned instance.</returns>
        public virtual ValueDomainCoordinator Clone()
        {
            // Shares the method and the DependentProperties array with the original and keeps its
            // Identity, so the clone equals the original. Blackboard is cleared and must be set
            // before Invoke.
            var clone = new ValueDomainCoordinator()
            {
                method = method,
                PropertyName = PropertyName,
                DependentProperties = DependentProperties,
                Blackboard = null,
                Identity = Identity,
                IsClone = true,
                Parent = Parent,
            };

            return clone;
        }

        public int CompareTo(ValueDomainCoordinator other)
        {
            // Compares other to this, which reverses the usual order, so sorting by this comparer
            // is descending by Identity.
            return other.Identity.CompareTo(Identity);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            else if (this == obj)
            {
                return true;
            }

            // Exact type match is required, so a subclass never equals a base instance even when
            // the identities match.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            var other = (ValueDomainCoordinator)obj;
            return identity.Equals(other.identity);
        }

        public override int GetHashCode()
        {
            return identity.GetHashCode();
        }

        public override string ToString()
        {
            var programName = Blackboard?.Program.Name;
            return "ValueDomainCoordinator: " +
                   "Blackboard=" + programName + "|" +
                   "PropertyName=" + PropertyName + "|" +
                   "DependentProperties=" + string.Join(",", (from dp in DependentProperties
                                                              orderby dp
                                                              select dp).ToArray()) + "|" +
                   "Method=" + method?.ReflectedType.FullName + "." + method?.Name;

        }
    }
}
