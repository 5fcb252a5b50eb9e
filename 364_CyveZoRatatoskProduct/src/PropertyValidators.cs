namespace CyveZo.Ratatosk.Product
{
    using System;
    using System.Linq;
    using System.Reflection;
    using Product.Properties;

    /// <summary>
    /// Checks a value before a property takes it; throws <see cref="PropertyValidationException"/> when the value
    /// is not allowed.
    /// </summary>
    public abstract class PropertyValidator
    {
        /// <summary>
        /// Gets or sets the name of the validated property.
        /// </summary>
        public string PropertyName { get; set; }

        /// <summary>
        /// Gets whether the validator also needs the values of other properties.
        /// </summary>
        internal virtual bool HasExtraProperties
        {
            get { return false; }
        }

        /// <summary>
        /// Reads the values of the other properties the validator needs from the blackboard.
        /// </summary>
        /// <returns>False when one of them is not on the blackboard.</returns>
        internal virtual bool SetExtraProperties(Blackboard blackboard)
        {
            return true;
        }

        /// <summary>
        /// Called when a value needs to be validated.
        /// </summary>
        public abstract void Validate(object value);

        /// <summary>
        /// Determines whether the method is a validator method.
        /// </summary>
        internal static bool IsValidator(MethodInfo method)
        {
            return Attribute.IsDefined(method, typeof(PropertyValidatorAttribute)) && method.IsStatic && method.IsPublic;
        }

        /// <summary>
        /// Creates the validator of a method marked with <see cref="PropertyValidatorAttribute"/>.
        /// </summary>
        internal static PropertyValidator CreateValidator(MethodInfo method)
        {
            var names = ((PropertyValidatorAttribute)Attribute.GetCustomAttribute(method, typeof(PropertyValidatorAttribute))).PropertyNames;
            var parameters = method.GetParameters();
            if (parameters.Length == 0)
                throw new BlackboardException(Resources.MustHaveOneArgument);
            if (names.Length != parameters.Length)
                throw new BlackboardException(Resources.WrongValidatorArgumentNumber, names.Length, parameters.Length);
            if (method.ReturnType != typeof(void))
                throw new BlackboardException(Resources.ValidatorMustNotReturn);

            // Array properties take only validators of Array.
            var validatedType = parameters[0].ParameterType.IsArray ? typeof(Array) : parameters[0].ParameterType;
            return (PropertyValidator)Activator.CreateInstance(
                typeof(MethodPropertyValidator<>).MakeGenericType(validatedType),
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { method, names }, null);
        }
    }

    /// <summary>
    /// Validator of the values of properties of type <typeparamref name="T"/>.
    /// </summary>
    public abstract class PropertyValidator<T> : PropertyValidator
    {
    }
}
