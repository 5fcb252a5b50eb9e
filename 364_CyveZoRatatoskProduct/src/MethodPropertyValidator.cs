namespace CyveZo.Ratatosk.Product
{
    using System;
    using System.Linq;
    using System.Reflection;
    using Product.Properties;

    /// <summary>
    /// Validates by calling a component's validator method: the validated value goes first, then the values of the
    /// other properties the <see cref="PropertyValidatorAttribute"/> names, in order.
    /// </summary>
    internal class MethodPropertyValidator<T> : PropertyValidator<T>
    {
        private readonly MethodInfo method;
        private readonly string[] extraPropertyNames;
        private object[] extraValues;

        public MethodPropertyValidator(MethodInfo method, string[] propertyNames)
        {
            this.method = method;
            PropertyName = propertyNames[0];
            extraPropertyNames = propertyNames.Skip(1).ToArray();
            extraValues = new object[extraPropertyNames.Length];
        }

        internal override bool HasExtraProperties
        {
            get { return extraPropertyNames.Length > 0; }
        }

        internal override bool SetExtraProperties(Blackboard blackboard)
        {
            if (blackboard == null || extraPropertyNames.Any(n => !blackboard.Properties.ContainsKey(n)))
            {
                return false;
            }

            extraValues = extraPropertyNames.Select(n => blackboard.Properties[n].Value).ToArray();
            return true;
        }

        public override void Validate(object value)
        {
            try
            {
                method.Invoke(null, new[] { value }.Concat(extraValues).ToArray());
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                if (e.InnerException is PropertyValidationException)
                {
                    throw e.InnerException;
                }

                throw new PropertyValidationException(e.InnerException.Message);
            }
        }
    }
}
