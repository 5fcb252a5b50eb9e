/*
 * Decodes raw data into a property value by calling a decoder method on a blackboard component
 * through reflection. The data goes first, followed by the current blackboard value of each name
 * in Dependencies in that order, so the method's parameters must follow the same sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace CyveZo.Ratatosk.Product
{
    internal class MethodPropertyDecoder : PropertyDecoder
    {
        private readonly BlackboardComponent component;
        private readonly MethodInfo decoderMethodInfo;

        public MethodPropertyDecoder(Type assembledType, BlackboardComponent component, MethodInfo decoderMethodInfo) : base (assembledType, decoderMethodInfo.ReturnType)
        {
            this.component = component;
            this.decoderMethodInfo = decoderMethodInfo;
        }

        public override object Decode(object data)
        {
            // The runtime type of data must fit AssembledType. A null data argument throws
            // NullReferenceException here.
            if (!this.AssembledType.IsAssignableFrom(data.GetType()))
            {
                throw new SynchronizationException(string.Format("The type of data must be compatible with {0}", this.AssembledType));
            }

            var inputs = new List<object>();
            inputs.Add(data);
            foreach (var d in this.Dependencies)
            {
                if (this.component.Blackboard.Properties.ContainsKey(d))
                {
                    inputs.Add(this.component.Blackboard.Properties[d].Value);
                }
                else
                {
                    // A dependency missing from the blackboard stops the decode before the method
                    // is called.
                    throw new SynchronizationException("The blackboard does not have a property named + " + d);
                }
            }

            return this.decoderMethodInfo.Invoke(this.component, inputs.ToArray());
        }
    }
}
