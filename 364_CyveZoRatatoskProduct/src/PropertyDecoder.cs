// <summary>
//   Defines the PropertyDecoder type.
// </summary>
namespace CyveZo.Ratatosk.Product
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using Product.Properties;

    /// <summary>
    /// Property decoder.
    /// </summary>
    public abstract class PropertyDecoder
    {
        /// <summary>
        /// Reference to the parent component.
        /// </summary>
        internal BlackboardComponent Parent;

        /// <summary>
        /// List of dependencies.
        /// </summary>
        private List<string> dependencies = new List<string>();

        /// <summary>
        /// Initializes a new instance of the <see cref="PropertyDecoder"/> class.
        /// </summary>
        /// <param name="assembledType">Type used when assembling data.</param>
        /// <param name="decodedType">Type used when casting decoded value.</param>
        protected PropertyDecoder(Type assembledType, Type decodedType)
        {
            this.AssembledType = assembledType;
            this.DecodedType = decodedType;
        }

        /// <summary>
        /// Gets the type used when assembling data.
        /// </summary>
        public Type AssembledType { get; protected set; }

        /// <summary>
        /// Gets the type used as output type of decoded value.
        /// </summary>
        public Type DecodedType { get; protected set; }

        /// <summary>
        /// Gets the name of the property that this decoder will decode for.
        /// </summary>
        public string PropertyName { get; protected set; }

        /// <summary>
        /// Gets a reference to the blackboard that connects all components.
        /// </summary>
        internal Blackboard BlackBoard { get; set; }

        /// <summary>
        /// Gets the dependencies of this property.
        /// </summary>
        internal string[] Dependencies
        {
            get
            {
                return this.dependencies.ToArray();
            }
        }

        /// <summary>
        /// Decodes the specified data.
        /// </summary>
        /// <param name="data">The data to decode.</param>
        /// <returns>The decoded value.</returns>
        public abstract object Decode(object data);

        /// <summary>
        /// Determines whether the method is a decoder method.
        /// </summary>
        /// <param name="method">Decoder method.</param>
        /// <returns>True if this is a decoder method.</returns>
        internal static bool IsDecoder(MethodInfo method)
        {
            // Only public static methods that carry PropertyDecoderAttribute are treated as
            // decoders.
            return Attribute.IsDefined(method, typeof(PropertyDecoderAttribute)) && method.IsStatic && method.IsPublic;
        }

        /// <summary>
        /// Creates a PropertyDecoder using a methodinfo with all the bells and whisles (attributes).
        /// </summary>
        /// <param name="component">Parent component.</param>
        /// <param name="method">Method info og the decoder.</param>
        /// <returns>A PropertyDecoder.</returns>
        internal static PropertyDecoder CreateDecoder(BlackboardComponent component, MethodInfo method)
        {
            // Ordering attributes and channel parameters are not allowed on decoders; each one is
            // rejected with its own error.
            if (Attribute.IsDefined(method, typeof(RunAfterAttribute)))
                throw new BlackboardException(Resources.IllegalAttributeTarget, "Commands", "RunAfterAttribute");
            if (Attribute.IsDefined(method, typeof(RunBeforeAttribute)))
                throw new BlackboardException(Resources.IllegalAttributeTarget, "Commands", "RunBeforeAttribute");
            if (method.GetParameters().Any(pi => pi.ParameterType == typeof(Channel)))
                throw new BlackboardException(Resources.MustNotHaveChannel, method.Name);

            var prop = (PropertyDecoderAttribute)Attribute.GetCustomAttribute(method, typeof(PropertyDecoderAttribute));
            // The type of the first parameter sets the assembled type. This throws if the method
            // has no parameters.
            PropertyDecoder ret = new MethodPropertyDecoder(method.GetParameters()[0].ParameterType, component, method);
            ret.PropertyName = prop.PropertyName;
            ret.Parent = component;
            // Dependencies from the dependencies attribute are added to the decoder's list.
            foreach (PropertyDecoderDependenciesAttribute pda in method.GetCustomAttributes(typeof(PropertyDecoderDependenciesAttribute), false))
            {
                ret.AddDependencies(pda.Dependencies);
            }

            return ret;
        }

        /// <summary>
        /// Adds the dependencies.
        /// </summary>
        /// <param name="names">Names to add to list of dependencies.</param>
        internal void AddDependencies(params string[] names)
        {
            // Duplicate names are kept; nothing here removes them.
            this.dependencies.AddRange(names);
        }
    }
}
