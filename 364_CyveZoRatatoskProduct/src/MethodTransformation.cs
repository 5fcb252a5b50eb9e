/*
 * Turns a component method into a blackboard transformation named component.method. Parameters
 * passed by value become inputs, and by-ref parameters become outputs. When invoked, it reads each
 * input from the blackboard, checks types in both directions, calls the method by reflection, and
 * collects the by-ref results by output name. Argument positions assume that all inputs come
 * before all outputs in the method's signature.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

namespace CyveZo.Ratatosk.Product
{
    internal class MethodTransformation : BlackboardTransformation
    {
        internal readonly BlackboardComponent component;
        protected MethodInfo MethodInfo { get; set; }

        /// <summary>
        /// Lets derived classes give their own name and set MethodInfo themselves. The component
        /// field stays null on this path.
        /// </summary>
        protected MethodTransformation(string name) : base(name)
        {
        }

        internal MethodTransformation(BlackboardComponent component, MethodInfo methodInfo)
            : this(component.Name + "." + methodInfo.Name)
        {
            this.component = component;
            this.MethodInfo = methodInfo;

            // Both ref and out parameters are by-ref, so both become outputs.
            foreach (var parameter in this.MethodInfo.GetParameters())
            {
                if (!parameter.ParameterType.IsByRef)
                {
                    this.AddInput(parameter.Name);
                }
                else
                {
                    this.AddOutput(parameter.Name);
                }
            }

            // A method whose parameters are all by-ref, or that has no parameters, is rejected.
            if (this.Inputs.Count == 0)
            {
                throw new ArgumentException(Properties.Resources.TransformationMustHaveOneInput);
            }
        }

        protected override Dictionary<string, object> DoInvoke(Blackboard blackboard)
        {
            // Introspect the method's signature
            var parameters = this.MethodInfo.GetParameters();

            // Check the inputs:
            var arguments = new object[parameters.Length];
            // Input i is bound to parameter i. This holds only while every input precedes every
            // output in the signature.
            for (var index = 0; index < this.Inputs.Count; index++)
            {
                var inputName = this.Inputs[index];
                var blackboardProperty = blackboard.Properties[inputName];
                // Only the property's declared type is checked against the parameter type, not the
                // runtime type of its value.
                if (!parameters[index].ParameterType.IsAssignableFrom(blackboardProperty.Type))
                { 
                    throw new BlackboardException(Properties.Resources.TransformationInputTypeMismatch, inputName, this.Name, parameters[index].ParameterType, blackboardProperty.Type);
                }

                // Special handling of booleans:
                if (parameters[index].ParameterType == typeof(bool))
                {
                    // Convert.ToBoolean yields a real bool even when the stored value has another
                    // runtime type. For example, an int 1 becomes true.
                    arguments[index] = Convert.ToBoolean(blackboardProperty.Value);
                }
                else
                {
                    arguments[index] = blackboardProperty.Value;
                }
            }

            // Check the outputs:
            for (var index = 0; index < this.Outputs.Count; ++index)
            {
                var outputName = this.Outputs[index];
                var formalParameter = parameters[index + this.Inputs.Count];
                // GetElementType strips the by-ref marker, so a ref int parameter gives int.
                var formalParameterType = formalParameter.ParameterType.GetElementType();
                var formalOutputType = blackboard.Properties[outputName].Type;
                // The check runs the other way from inputs: the blackboard property must accept
                // what the method writes.
                if (!formalOutputType.IsAssignableFrom(formalParameterType))
                {
                    throw new BlackboardException(Properties.Resources.TransformationOutputTypeMismatch, outputName, this.Name, blackboard.Properties[outputName].Type, formalParameterType);
                }
            }

            // Assemble the argument list:
            try
            {
                // Invoke copies by-ref results back into the arguments array, and the loop below
                // reads them from there.
                this.MethodInfo.Invoke(this.component, arguments);

                var retVals = new Dictionary<string, object>(this.Outputs.Count);
                for (var index = 0; index < this.Outputs.Count; ++index)
                {
                    var name = this.Outputs[index];
                    retVals[name] = arguments[index + this.Inputs.Count];
                }
                return retVals;
            }
            catch (TargetInvocationException tie)
            {
                // Preparing the exception message
                var sb = new StringBuilder();
                sb.AppendFormat("Invoking the transformation '{0}' with ", this.Name);
                for (int i = 0; i < Inputs.Count; i++)
                {
                    sb.AppendFormat("{0} = {1} ", Inputs[i], arguments[i] == null ? "null" : arguments[i].ToString());
                }
                sb.Append("failed.");

                // Only TargetInvocationException is wrapped here, which is raised when the method
                // itself throws. Its inner exception is kept, and the message lists each input as
                // name = value.
                throw new BlackboardException(sb.ToString(), tie.InnerException);
            }
        }
    }
}
