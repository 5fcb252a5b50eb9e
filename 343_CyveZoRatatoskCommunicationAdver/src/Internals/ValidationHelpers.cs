/*
 * Returns value as enum T when Enum.IsDefined finds it among T's named members; otherwise it logs
 * a warning and returns the fallback. As Enum.IsDefined requires, value must be a T or of T's
 * underlying integer type.
 */
using System;
using NLog;

namespace CyveZo.Ratatosk.Communication.Advertisement.Internals
{
    internal static class ValidationHelpers
    {
        private static readonly Logger Logger = LogManager.GetLogger("CyveZo.Ratatosk.Communication.Advertisement");

        public static T GetValidateEnumValue<T>(object value, object valueToUseIfNotDefined)
        {
            if (!Enum.IsDefined(typeof(T), value))
            {
                Logger.Warn(
                    $"GetValidateEnumValue: Value of {typeof(T).Name} is outside known range ({(int)value}). Using {valueToUseIfNotDefined} ({(int)valueToUseIfNotDefined})");
                return (T)valueToUseIfNotDefined;
            }
            return (T)value;
        }
    }
}
