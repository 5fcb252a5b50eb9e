using CyveZo.Fuse.Common;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Fuse.DeviceAccessLayer.InfoSpaceService
{
    /// <summary>
    /// Borrowed and modified from Loki Edge.
    /// This class is the basic class for reading the audiogram from an instrument.
    /// The class uses the chain or responsibility pattern to allow chaining of reader
    /// implementations based on the underlying firmware structure/version.
    /// </summary>
    public abstract class AudiogramReaderBase
    {
        /// <summary>
        /// Gets or sets reference to the next audiogram reader.
        /// </summary>
        /// <value>A reference to the next audiogram reader.</value>
        public AudiogramReaderBase Next { get; set; }

        /// <summary>
        /// Sets the next audiogram reader and returns the set object.
        /// </summary>
        /// <param name="nextReader">The next audiogram reader.</param>
        /// <returns>The next reader object that was set.</returns>
        public AudiogramReaderBase SetNext(AudiogramReaderBase nextReader)
        {
            // Only this link is set; whatever Next was before is replaced, so calling SetNext
            // twice on the same reader drops the earlier successor rather than inserting after it.
            this.Next = nextReader;
            // Returning the argument rather than this lets chains be built fluently, as
            // a.SetNext(b).SetNext(c), each call linking the next one further down.
            return nextReader;
        }

        /// <summary>
        /// When implemented in a derived class, it will read and return the audiogram from the passed instrument object.
        /// in firmware - cleaned up considerably from Loki Edge implementation.
        /// </summary>
        /// <param name="instrument">The instrument.</param>
        /// <returns>The audiogram.</returns>
        internal abstract Audiogram Read(IRatatoskProduct instrument);

        /// <summary>
        /// When implemented in a derived class, it will read and return the audiogram from the passed database for the passed serialNumber.
        /// in the database - cleaned up considerably from Loki Edge implementation.
        /// </summary>
        /// <param name="serialNumber">The instrument serial number.</param>
        /// <param name="side">The instrument side.</param>
        /// <returns>The audiogram.</returns>
        internal abstract Audiogram Read(string serialNumber, EarSide side);
    }
}
