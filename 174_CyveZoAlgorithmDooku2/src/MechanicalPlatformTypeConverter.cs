using System;

namespace CyveZo.Algorithm.Dooku2
{
    /// <summary>
    /// Converts 'mechanical platform' input (in a string) into proper type of mechanical platform (<see cref="MechanicalPlatformType"/>).
    /// </summary>
    public class MechanicalPlatformTypeConverter
    {
        /// <summary>
        /// Converts a string into the corresponding <see cref="MechanicalPlatformType"/> type.
        /// </summary>
        /// <param name="mechanicalPlatform">The string to convert.</param>
        /// <returns>An instance of the specified <see cref="MechanicalPlatformType"/> type.</returns>
        /// <exception cref="ArgumentException">The specified string cannot be converted into a proper <see cref="MechanicalPlatformType"/> type.</exception>
        public static MechanicalPlatformType ToMechanicalPlatformType(string mechanicalPlatform)
        {
            // Unlike the input mode conversion, this parse is case-sensitive. It also accepts
            // numeric strings, including values outside the defined members, for example "7".
            return (MechanicalPlatformType) Enum.Parse(typeof(MechanicalPlatformType), mechanicalPlatform);
        }
    }
}
