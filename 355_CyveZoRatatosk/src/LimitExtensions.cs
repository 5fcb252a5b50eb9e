using System;

namespace CyveZo.Ratatosk
{
    public static class LimitExtensions
    {
        /// <summary>
        /// Ensures that this value is at least as large as the given value.
        /// </summary>
        /// <typeparam name="T">The type of the value and the limit.</typeparam>
        /// <param name="arg">The value to potentially limit.</param>
        /// <param name="limit">The limit.</param>
        /// <returns><paramref name="arg"/> if it is greater than or equal to <paramref name="limit"/>, else <paramref name="limit"/>.</returns>
        public static T AtLeast<T>(this IComparable<T> arg, T limit) where T : struct
        {
            // Returns the limit when arg compares lower; equal values return arg.
            if (arg.CompareTo(limit) < 0)
            {
                return limit;
            }

            // Unboxes arg back to T, which throws if arg is an IComparable<T> of a different
            // runtime type.
            return (T)arg;
        }

        /// <summary>
        /// Ensures that this value is at most as large as the given value.
        /// </summary>
        /// <typeparam name="T">The type of the value and the limit.</typeparam>
        /// <param name="arg">The value to potentially limit.</param>
        /// <param name="limit">The limit.</param>
        /// <returns><paramref name="arg"/> if it is less than or equal to <paramref name="limit"/>, else <paramref name="limit"/>.</returns>
        public static T AtMost<T>(this IComparable<T> arg, T limit) where T : struct
        {
            // Returns the limit when arg compares higher, capping the value.
            if (arg.CompareTo(limit) > 0)
            {
                return limit;
            }

            return (T)arg;
        }
    }
}
