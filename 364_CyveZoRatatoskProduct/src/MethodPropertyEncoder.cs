/*
 * Encodes by calling a component method through reflection, with the given values as its
 * arguments, and passes the method's return type to the base class.
 */
namespace CyveZo.Ratatosk.Product
{
    using System;
    using System.Reflection;

    internal class MethodPropertyEncoder : PropertyEncoder
    {
        private readonly BlackboardComponent component;
        private readonly MethodInfo methodInfo;
        private readonly ParameterInfo[] parameterInfo;

        public MethodPropertyEncoder(BlackboardComponent component, MethodInfo methodInfo, String[] propertyNames)
            : base(methodInfo.ReturnParameter.ParameterType)
        {
            this.component = component;
            this.Parent = component;
            this.methodInfo = methodInfo;
            this.PropertyNames = propertyNames;
            this.parameterInfo = methodInfo.GetParameters();
        }

        protected internal override object Encode(object[] values)
        {
            try
            {
                return this.methodInfo.Invoke(this.component, values);
            }
            catch (Exception e)
            {
                // Any failure is rethrown as a BlackboardException that names the method and the
                // component. This includes the TargetInvocationException that reflection wraps
                // around an exception thrown inside the method.
                throw new BlackboardException(e, "Failed to invoke encoder '{0}' in '{1}'.", this.methodInfo.Name, this.component.DisplayName);
            }
        }
    }
}
