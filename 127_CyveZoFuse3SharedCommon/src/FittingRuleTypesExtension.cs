using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse3.Shared.Common
{
    /// <summary>
    /// Provides extension methods for enum type FittingRuleTypes
    /// </summary>
    public static class FittingRuleTypesExtension
    {
        /// <summary>
        /// Gets the corresponding setting name from value.
        /// </summary>
        /// <param name="type">The type.</param>
        public static string GetFittingRulePostFix(this FittingRuleTypes type)
        {
            var typeString = type.ToString();
            switch (type)
            {
                // The curve and cap variants share a postfix so both resolve to the same setting
                // name.
                case FittingRuleTypes.NALNL_V_Curve:
                case FittingRuleTypes.NALNL_V_Cap:
                    typeString = FittingRuleTypes.NALNL_V_Curve.ToString();
                    break;
                case FittingRuleTypes.DSL_Curve:
                case FittingRuleTypes.DSL_Cap:
                    typeString = FittingRuleTypes.DSL_Curve.ToString();
                    break;
                default:
                    break;
            }

            return typeString;
        }
    }
}
