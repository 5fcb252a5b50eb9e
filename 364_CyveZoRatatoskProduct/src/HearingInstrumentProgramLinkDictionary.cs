using System.Collections.Generic;
using System.Linq;

namespace CyveZo.Ratatosk.Product
{
    /// <summary>
    /// The links of a base program, by name.
    /// </summary>
    public class HearingInstrumentProgramLinkDictionary
    {
        private readonly Dictionary<string, HearingInstrumentProgramLink> links;

        public HearingInstrumentProgramLinkDictionary(HearingInstrumentProgramLink[] links)
        {
            this.links = (links ?? new HearingInstrumentProgramLink[0]).ToDictionary(l => l.Name);
        }

        public HearingInstrumentProgramLink this[string name] => links[name];

        public IEnumerable<HearingInstrumentProgramLink> Values => links.Values;

        /// <summary>
        /// The links in the order they are started: by priority.
        /// </summary>
        public IEnumerable<HearingInstrumentProgramLink> ProgramLinksPrioritized => links.Values.OrderBy(l => l.Priority).ToList();

        /// <summary>
        /// Synchronises the linked programs of the active links, in order of priority.
        /// </summary>
        public void SynchronizeAllActive(Channel channel, SynchronizationType synchronizationType)
        {
            foreach (var link in ProgramLinksPrioritized.Where(l => l.IsActive))
            {
                link.Program.Synchronize(channel, synchronizationType);
            }
        }
    }
}
