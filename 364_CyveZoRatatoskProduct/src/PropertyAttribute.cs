//   <summary>
//   Defines the PropertyAttribute type.
//   </summary>
namespace CyveZo.Ratatosk.Product
{
    using System;
    
    /// <summary>
    /// Attribute declaring client blackboard property.
    /// </summary>
    /// <remarks>
    /// Applied on a property containing the classes that holds the state, or on the class.
    /// </remarks>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class PropertyAttribute : Attribute
    {
        /// <summary>
        /// Gets the blackboard property declared by this attribute.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Gets the type of data this property is supposed to hold.
        /// It is required to create the property on the blackboard.
        /// </summary>
        public Type Type { get; private set; }

        /// <summary>
        /// Gets or sets the type for the custom property that should be used to format and set the values.
        /// </summary>
        public Type CustomSerializerType { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether a command should not be added for this property.
        /// </summary>
        public string IsVisibleOn { get; set; }

        /// <summary>
        /// Gets or sets the default value of the blackboard property.
        /// This value is set in Blackboard.Initialize().
        /// </summary>
        public object DefaultValue { get; set; }

        /// <summary>
        /// Gets or sets the smallest accepted value of the blackboard property.
        /// </summary>
        public object MinValue { get; set; }

        /// <summary>
        /// Gets or sets the largest accepted value of the blackboard property.
        /// </summary>
        public object MaxValue { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the property will be cached for up/down of complete state - default false.
        /// </summary>
        public bool IsShared { get; set; }

        /// <summary>
        /// Gets or sets a value indicating the property can only be set from an external source.
        /// </summary>
        public bool FromConfiguration { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the BlackboardProperty must be set with a valid value.
        /// </summary>
        public bool MustNotBeNull { get; set; }

        /// <summary>
        /// Gets or sets an array of the allowed values.
        /// </summary>
        public string[] AllowedValues { get; set; }

        /// <summary>
        /// Gets or sets the description of the property.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this property will not be serialized/saved as part of the presets.
        /// Properties with this set will not be deserialized/loaded as part of presets either.
        /// </summary>
        public bool IsNotForPreset { get; set; }

        /// <summary>
        /// Gets or sets the required length of the data to set to the property. Used when packing/unpacking data.
        /// On setting the property this argument is applied to validate correct property type.
        /// </summary>
        public object RequiredLength { get; set; }

        /// <summary>
        /// Gets or sets a name of a property to synchronize to when using Binaural communication.
        /// </summary>
        public string BinauralSynchronizeTo { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the property should be compared by using equal instead of the standard default compare.
        /// </summary>
        public bool UseEqualForComparison { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="PropertyAttribute"/> class.
        /// </summary>
        /// <param name="name">Name of property.</param>
        /// <param name="type">Type of property's value.</param>
        public PropertyAttribute(string name, Type type)
        {

            // Null and empty names are both rejected; the type must be non-null too.
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("name");
            }

            if (type == null)
            {
                throw new ArgumentNullException("type");
            }


            // Name and Type are set only here, while every other setting is an optional named
            // argument.
            this.Name = name;
            this.Type = type;
        }
    }
}
