using System;
using System.Collections;
using System.Collections.ObjectModel;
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

        /// <summary>
        /// The programs the instrument has now.
        /// </summary>
        public ReadOnlyCollection<HearingInstrumentProgram> AvailablePrograms
        {
            get { return programs.AsReadOnly(); }
        }

        /// <summary>
        /// One program of each type the instrument can run.
        /// </summary>
        public ReadOnlyCollection<HearingInstrumentProgram> PossiblePrograms
        {
            get { return Array.AsReadOnly(HearingInstrument.PossibleProgramsBackingCollection ?? new HearingInstrumentProgram[0]); }
        }

        /// <summary>
        /// Creates a new program of the type of the given possible program and adds it to the instrument.
        /// </summary>
        public HearingInstrumentProgram CreateProgram(HearingInstrumentProgram possibleProgram)
        {
            var program = possibleProgram.CreateProgramOfThisType();
            program.HearingInstrument = HearingInstrument;
            Add(program);
            return program;
        }

        public HearingInstrumentProgram CreateProgram(ProgramType programType)
        {
            var possibleProgram = PossiblePrograms.FirstOrDefault(p => p.ProgramType == programType);
            if (possibleProgram == null)
            {
                throw new ProductException(string.Format("The instrument has no program of type {0}", programType));
            }

            return CreateProgram(possibleProgram);
        }

        /// <summary>
        /// Swaps the places of two programs of the collection.
        /// </summary>
        public void SwapPrograms(HearingInstrumentProgram program1, HearingInstrumentProgram program2)
        {
            int index1 = programs.IndexOf(program1);
            int index2 = programs.IndexOf(program2);
            if (index1 < 0 || index2 < 0)
            {
                throw new ProductException("Only programs of the collection can be swapped");
            }
            programs[index1] = program2;
            programs[index2] = program1;
        }

        public bool RemoveProgram(HearingInstrumentProgram program)
        {
            return RemoveProgramInternal(program);
        }

        internal void Add(HearingInstrumentProgram program)
        {
            if (!programs.Contains(program))
            {
                programs.Add(program);
                if (program.Blackboard != null) HearingInstrument.Controller.AddBlackboard(program.Blackboard);
            }
        }

        internal bool RemoveProgramInternal(HearingInstrumentProgram program)
        {
            if (!programs.Remove(program))
            {
                return false;
            }
            // A disposed program's blackboard has already left the controller.
            if (program.Blackboard?.BlackboardsController == HearingInstrument.Controller)
            {
                HearingInstrument.Controller.RemoveBlackboard(program.Blackboard);
            }
            return true;
        }

        /// <summary>
        /// The programs of the given preset type, of one application when it is given.
        /// </summary>
        public IEnumerable<HearingInstrumentProgram> GetProgramsOfPresetType(PresetType presetType, int? applicationId = null)
        {
            return programs.Where(p => p.PresetType == presetType && (applicationId == null || p.ApplicationId == applicationId)).ToList();
        }

        /// <summary>
        /// The number of presets of the given type that no program takes yet, as the instrument's preset table counts them.
        /// </summary>
        public int GetNumberOfFreePresetsOfPresetType(PresetType presetType)
        {
            return (int)HearingInstrument.Program.Blackboard.Commands["PresetTableHandler.FindNumberOfUnused"].Invoke(presetType);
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
