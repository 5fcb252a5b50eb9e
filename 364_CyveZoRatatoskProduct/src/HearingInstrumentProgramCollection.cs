using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace CyveZo.Ratatosk.Product
{
    /// <summary>
    /// The programs of a hearing instrument.
    /// </summary>
    public class HearingInstrumentProgramCollection : IEnumerable<HearingInstrumentProgram>
    {
        private readonly List<HearingInstrumentProgram> programs = new List<HearingInstrumentProgram>();

        internal HearingInstrumentProgramCollection(HearingInstrument hearingInstrument)
        {
            HearingInstrument = hearingInstrument;
        }

        public HearingInstrument HearingInstrument { get; private set; }

        public int Count
        {
            get { return programs.Count; }
        }

        internal void Add(HearingInstrumentProgram program)
        {
            if (!programs.Contains(program))
            {
                programs.Add(program);
            }
        }

        internal bool RemoveProgramInternal(HearingInstrumentProgram program)
        {
            return programs.Remove(program);
        }

        /// <summary>
        /// The programs of the given preset type, of one application when it is given.
        /// </summary>
        public IEnumerable<HearingInstrumentProgram> GetProgramsOfPresetType(PresetType presetType, int? applicationId = null)
        {
            return programs.Where(p => p.PresetType == presetType && (applicationId == null || p.ApplicationId == applicationId)).ToList();
        }

        public IEnumerator<HearingInstrumentProgram> GetEnumerator()
        {
            return programs.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
