namespace CyveZo.Ratatosk.Product
{
    using System;
    using System.Reflection;

    /// <summary>
    /// Property encoder: turns the values of one or more properties into the form a synchronizer writes to the
    /// device (for example a firmware variable).
    /// </summary>
    public abstract class PropertyEncoder
    {
        /// <summary>
        /// Reference to the parent component.
        /// </summary>
        internal BlackboardComponent Parent;

        /// <summary>
        /// Initializes a new instance of the <see cref="PropertyEncoder"/> class.
        /// </summary>
        /// <param name="encodedType">Type of the encoded value.</param>
        protected PropertyEncoder(Type encodedType)
        {
            this.EncodedType = encodedType;
        }

        /// <summary>
        /// Gets the type of the encoded value, which selects the synchronizer that takes it.
        /// </summary>
        public Type EncodedType { get; protected set; }

        /// <summary>
        /// Gets the names of the properties whose values are encoded, in the order <see cref="Encode"/> takes them.
        /// </summary>
        public string[] PropertyNames { get; protected set; }

        /// <summary>
        /// Gets or sets whether the encoded value is left out of presets.
        /// </summary>
        public bool NotForPreset { get; set; }

        /// <summary>
        /// Gets or sets the blackboard that connects all components.
        /// </summary>
        internal Blackboard BlackBoard { get; set; }

        /// <summary>
        /// Encodes the specified values.
        /// </summary>
        /// <param name="values">The property values, in the order of <see cref="PropertyNames"/>.</param>
        /// <returns>The encoded value.</returns>
        protected internal abstract object Encode(object[] values);

        /// <summary>
        /// Determines whether the method is an encoder method.
        /// </summary>
        /// <param name="method">Encoder method.</param>
        /// <returns>True if this is an encoder method.</returns>
        internal static bool IsEncoder(MethodInfo method)
        {
            return Attribute.IsDefined(method, typeof(PropertyEncoderAttribute)) && method.IsStatic && method.IsPublic;
        }
    }
}
