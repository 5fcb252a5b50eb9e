using System.Collections.Generic;
using System.Linq;

namespace CyveZo.Ratatosk.Product
{
    /// <summary>
    /// Bind property to object
    /// </summary>
    /// <example>
    /// <code>
    /// [ForeignEntityEncoder("BenAdaptGuiSettings", "HearingAid_0.Ben.Adapt.GuiSettings")]
    /// public BenAdaptGuiSettingsInfo BenAdaptGuiSettings
    ///(List<FirmwareVariable> variables, object[] values)
    /// {
    ///     get
    ///     {
    ///         return BlackboardInfoHelper.GetForeignEntityInfo<BenAdaptGuiSettingsInfo>(variables, (string)components["BenAdaptGuiSettings"].Value);
    ///     }
    ///     set
    ///     {
    ///         BlackboardInfoHelper.SetForeignEntityInfo<BenAdaptGuiSettingsInfo>(variables, (string)components["BenAdaptGuiSettings"].Value, value);
    ///     }
    /// }
    /// </code>
    /// </example>
    internal class ForeignEntityEncoder : PropertyEncoder
    {
        BlackboardComponent component;
        System.Reflection.MethodInfo methodInfo;

        /// <summary>
        /// Initializes a new instance of the <see cref="ForeignEntityEncoder"/> class.
        /// </summary>
        /// <param name="component">The parameter component.</param>
        /// <param name="methodInfo">The parameter methodInfo.</param>
        /// <param name="entityNames">The parameter entityNames.</param>
        public ForeignEntityEncoder(BlackboardComponent component, System.Reflection.MethodInfo methodInfo, string[] entityNames)
            : base(methodInfo.ReturnParameter.ParameterType)
        {
            this.component = component;
            this.Parent = component;
            this.methodInfo = methodInfo;
            this.PropertyNames = entityNames;
        }

        /// <summary>
        /// Encodes the specified values.
        /// </summary>
        /// <param name="values">The parameter values.</param>
        /// <returns>The return type.</returns>
        protected internal override object Encode(object[] values)
        {
            // Returns null when the global-properties program's firmware cannot be reached, with
            // no controller, no matching blackboard, or no firmware, instead of throwing.
            if (component.Blackboard.BlackboardsController == null)
                return null;

            // Only the first blackboard whose program type is GlobalPropertiesProgram is used. Any
            // others are ignored.
            Blackboard bb = component.Blackboard.BlackboardsController.Blackboards.Where(
            delegate (Blackboard c)
            {
                return c.ProgramType == ProgramType.GlobalPropertiesProgram;
            }).FirstOrDefault();

            if (bb == null)
                return null;

            if (bb.Firmware == null)
                return null;

            // The target method's first parameter receives the global firmware variables, and the
            // encoded values follow in their original order. The method signature must match this
            // layout, or Invoke throws.
            List<object> newParams = new List<object>();
            newParams.Add(bb.Firmware.Variables);
            newParams.AddRange(values);

            return methodInfo.Invoke(component, newParams.ToArray());
        }
    }
}
