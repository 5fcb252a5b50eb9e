using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.FrameWorkController.Interfaces;

namespace CyveZo.Fuse.Domain
{
    /// <summary>
    /// The program slots of one kind (normal, accessory or virtual) of an active product. A slot's
    /// instrument program number is HIStartIndex plus its place, counted from 1.
    /// </summary>
    public class ProgramSlots : List<ProgramSlot>, INotifyPropertyChanged, IDisposable
    {
        private readonly ActiveProduct _Owner;
        private readonly IFrameWorkController _FrameWorkController;
        private ushort _MaxSlots;

        public ProgramSlots(ActiveProduct owner, IFrameWorkController frameWorkController)
        {
            _Owner = owner;
            _FrameWorkController = frameWorkController;
            IsAutoShifting = true;
            MinSlots = 1;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler<DEventArgs> ItemRemoved;

        public int HIStartIndex { get; set; }
        public bool? CanRemoveOverride { get; set; }
        /// <summary>
        /// A new program goes to the first free slot; otherwise to the slot it is meant for.
        /// </summary>
        public bool IsAutoShifting { get; set; }
        public bool IsVirtual { get; set; }
        public DAILimit DAISlotConfig { get; set; }
        public ushort MinSlots { get; set; }

        public ushort MaxSlots
        {
            get { return _MaxSlots; }
            set
            {
                if (_MaxSlots != value)
                {
                    _MaxSlots = value;
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs("MaxSlots"));
                    }
                }
            }
        }

        /// <summary>
        /// The environments of the owning product, which its slots choose from.
        /// </summary>
        public SortedList<string, Environment> Environments
        {
            get { return _Owner != null && _Owner.Environments != null ? _Owner.Environments : new SortedList<string, Environment>(); }
        }

        public int ActiveCount
        {
            get { return this.Count(s => s != null && s.IsActive); }
        }

        /// <summary>
        /// The programs whose environment has the DAI feature.
        /// </summary>
        public int DAIProgramCount
        {
            get { return this.Count(s => s != null && s.IsActive && s.CurrentEnvironment != null && s.CurrentEnvironment.ContainsFeatureWithId("DAI")); }
        }

        public ProgramSlot NextAvailableSlot
        {
            get { return this.FirstOrDefault(s => s != null && !s.IsActive && s.IsAvailable); }
        }

        public CurveCompressionMode NextCompressionMode
        {
            get { return Count > 0 ? this[0].NextCompressionMode : (CurveCompressionMode)0; }
        }

        /// <summary>
        /// Gives the slot (the next free one where none is given) a new program in the environment
        /// of that id.
        /// </summary>
        public ProgramSlot AddNewProgramSetEnvironment(string environmentId, ProgramSlot slot = null)
        {
            slot = slot ?? NextAvailableSlot;
            if (slot == null)
            {
                return null;
            }

            int programIndex = HIStartIndex + IndexOf(slot) + 1;
            slot.SetProgram(new Program(_Owner, Session.Instance, _FrameWorkController, programIndex));
            slot.SetCurrentEnvironment(environmentId);
            return slot;
        }

        /// <summary>
        /// Moves the program of one slot to another place, the ones between moving up by one; the
        /// programs take their new places' numbers. False where either place is outside the slots.
        /// </summary>
        public bool ShiftPrograms(int fromIndex, int toIndex)
        {
            if (fromIndex < 0 || toIndex < 0 || fromIndex >= Count || toIndex >= Count || fromIndex == toIndex)
            {
                return false;
            }

            ProgramSlot moved = this[fromIndex];
            RemoveAt(fromIndex);
            Insert(toIndex, moved);
            for (int i = Math.Min(fromIndex, toIndex); i <= Math.Max(fromIndex, toIndex); i++)
            {
                this[i].SlotIndex = HIStartIndex + i + 1;
                if (this[i].Program != null)
                {
                    this[i].Program.ProgramIndex = this[i].SlotIndex;
                }
            }
            return true;
        }

        /// <summary>
        /// Removes the slot with its program.
        /// </summary>
        public void Delete(ProgramSlot slot)
        {
            if (slot == null || !Remove(slot))
            {
                return;
            }

            slot.OnProgramRequest -= OnProgramRequested;
            slot.Dispose();
            if (ItemRemoved != null)
            {
                ItemRemoved(this, new DEventArgs(slot));
            }
        }

        public new void Add(ProgramSlot slot)
        {
            base.Add(slot);
            if (slot != null)
            {
                slot.OnProgramRequest += OnProgramRequested;
            }
        }

        public void Dispose()
        {
            foreach (ProgramSlot slot in this.ToList())
            {
                if (slot != null)
                {
                    slot.Dispose();
                }
            }
            Clear();
        }

        private void OnProgramRequested(object sender, EventArgs<Environment> e)
        {
            ProgramSlot slot = sender as ProgramSlot;
            if (slot != null && e.Value != null)
            {
                AddNewProgramSetEnvironment(e.Value.ID, slot);
            }
        }
    }
}
