using System.Runtime.Serialization;

namespace CyveZo.Fuse.DeviceAccessLayer.InfoSpaceService
{
    /// <summary>
    /// Typed helpers for reading and writing values of a <see cref="SerializationInfo"/>.
    /// </summary>
    public static class SerializationInfoExt
    {
        /// <summary>
        /// Gets the value stored under the passed id as the given type.
        /// </summary>
        /// <typeparam name="T">The value type.</typeparam>
        /// <param name="info">info</param>
        /// <param name="id">The value id.</param>
        /// <returns>The stored value.</returns>
        public static T GetValue<T>(this SerializationInfo info, string id)
        {
            // GetValue converts the stored entry to T and the cast unboxes it; a missing id throws
            // SerializationException, and a stored value that cannot convert to T throws as well.
            return (T)info.GetValue(id, typeof(T));
        }

        /// <summary>
        /// Adds the value under the passed id as the given type.
        /// </summary>
        /// <typeparam name="T">The value type.</typeparam>
        /// <param name="info">info</param>
        /// <param name="id">The value id.</param>
        /// <param name="value">The value.</param>
        public static void AddValue<T>(this SerializationInfo info, string id, object value)
        {
            // The value is stored with T as its declared type, so T must match what the reading
            // side later asks for with GetValue of the same id.
            info.AddValue(id, value, typeof(T));
        }
    }
}
