namespace CyveZo.Nibelung.Core
{
    using System;
    using System.Globalization;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Contains helper methods that validate internal data
    /// </summary>
    internal static class ValidationHelpers
    {
        #region Validation

        /// <summary>
        /// Validate that the array is a given size
        /// </summary>
        /// <param name="buffer">The buffer to validate</param>
        /// <param name="expectedLength">The expected size of the buffer</param>
        /// <param name="name">The name of the thing we're validating, for the exception</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ValidateBuffer(byte[] buffer, int expectedLength, string name)
        {
            // The caller's name is used as the parameter name in both exceptions.
            if (buffer == null)
            {
                throw new ArgumentNullException(name);
            }

            // The length must match exactly; a longer buffer is rejected just like a shorter one.
            if (buffer.Length != expectedLength)
            {
                throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, "{0} must be exactly {1} bytes (is {2})", name, expectedLength, buffer.Length), name);
            }
        }

        #endregion
    }
}
