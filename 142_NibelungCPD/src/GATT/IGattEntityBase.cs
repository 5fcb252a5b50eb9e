using Nibelung.Domain;

namespace Nibelung.CPD.GATT
{
    /// <summary>
    /// Common base for services, characteristics and descriptors.
    /// </summary>
    public interface IGattEntityBase
    {
        /// <summary>
        /// The UUID of this entity.
        /// </summary>
        Uuid Uuid { get; }

        /// <summary>
        /// An user defined property that can be used for arbitrary data.
        /// </summary>
        object Tag { get; set; }
    }
}
