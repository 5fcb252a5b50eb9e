/*
 * Holds the identifiers of an observation, its description and its side, plus an optional related
 * program index and program name ID, all set through the constructor.
 */
using CyveZo.Fuse3.DomainSupport.Interfaces;

namespace CyveZo.Fuse3.DomainSupport
{
    public class Observation : IObservation
    {
        public long DescriptionID { get; set; }
        public long ID { get; set; }
        public long SideID { get; set; }
        public int RelatedProgramIndex { get; set; }
        public long RelatedProgramNameId { get; set; }
        /// <summary>
        /// When the program arguments are omitted, both the program index and the program name ID
        /// are stored as -1.
        /// </summary>
        public Observation(long id, long descriptionID, long sideID, int programIndex = -1, long programStringId = -1)
        {
            ID = id;
            DescriptionID = descriptionID;
            SideID = sideID;
            RelatedProgramIndex = programIndex;
            RelatedProgramNameId = programStringId;
        }
    }
}
