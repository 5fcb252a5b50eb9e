using CyveZo.Fuse.Common;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Fuse.DeviceAccessLayer.InfoSpaceService
{
    /// <summary>
    /// Borrowed and modified from Loki Edge.
    /// This class is the basic class for writing the audiogram to an instrument.
    /// The class uses the chain or responsibility pattern to allow chaining of writer
    /// implementations based on the underlying firmware structure.
    /// </summary>
    public abstract class AudiogramWriterBase
    {
        /// <summary>
        /// Gets or sets reference to the next audiogram writer.
        /// </summary>
        /// <value>A reference to the next audiogram writer.</value>
        public AudiogramWriterBase Next { get; set; }

        /// <summary>
        /// Sets the next audiogram writer and returns the set object.
        /// </summary>
        /// <param name="nextReader">The next audiogram reader.</param>
        /// <returns>The next reader object that was set.</returns>
        public AudiogramWriterBase SetNext(AudiogramWriterBase nextReader)
        {
            // Only this link is set; any earlier Next is overwritten, so a second SetNext call on
            // the same writer replaces its successor instead of appending.
            this.Next = nextReader;
            // The argument is returned, not this, so a.SetNext(b).SetNext(c) builds a chain a to b
            // to c in one expression.
            return nextReader;
        }

        /// <summary>
        /// When implemented in a derived class, it will write the audiogram to the passed instrument object.
        /// in firmware - cleaned up considerably from Loki Edge implementation.
        /// </summary>
        /// <param name="instrument">The instrument.</param>
        /// <param name="audiogram">The audiogram.</param>
        internal abstract void Write(IRatatoskProduct instrument, Audiogram audiogram);

        /// <summary>
        /// When implemented in a derived class, it will write the audiogram to the passed serialnumber.
        /// in firmware - cleaned up considerably from Loki Edge implementation.
        /// </summary>
        /// <param name="serialnumber">The instrument serialnumber.</param>
        /// <param name="side">The instrument side.</param>
        /// <param name="audiogram">The audiogram.</param>
        internal abstract void Write(string serialnumber, EarSide side, Audiogram audiogram);
    }
}
