using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.Library.StringService;

namespace CyveZo.Fuse.UI.CustomControls
{
    /// <summary>
    /// The program places of one kind (the instruments' programs, accessory programs or the comparison's virtual
    /// ones) over both sides' slot lists (used by the program tabs, paste,
    /// re-order and comparison). Place n couples the n-th slot of each side.
    /// </summary>
    public class ProgramCouplerController : IDisposable
    {
        private readonly ISession _Session;
        private readonly IStringServiceManager _StringServiceManager;
        private readonly List<ProgramCoupler> _Couplers = new List<ProgramCoupler>();

        /// <summary>
        /// A place was selected (the coupler is the sender).
        /// </summary>
        public event EventHandler CouplerSelected;

        /// <summary>
        /// The places were built again.
        /// </summary>
        public event EventHandler CouplersChanged;

        public ProgramCouplerController(ISession session, IStringServiceManager strManager, ProgramType programType)
        {
            if (session == null)
                throw new ArgumentNullException("session", "A controller needs the session.");

            _Session = session;
            _StringServiceManager = strManager;
            ProgramType = programType;
            IsEnabled = true;
            Refresh();
        }

        public ProgramType ProgramType { get; private set; }

        public List<ProgramCoupler> Couplers
        {
            get { return _Couplers; }
        }

        public List<ProgramSlot> LeftSlots
        {
            get { return SlotsOf(EarSide.LEFT_EAR); }
        }

        public List<ProgramSlot> RightSlots
        {
            get { return SlotsOf(EarSide.RIGHT_EAR); }
        }

        /// <summary>
        /// Whether the comparison's program was kept when the comparison was left.
        /// </summary>
        public bool IsProgramCouplerSaved { get; set; }

        public bool IsEnabled { get; private set; }

        public void Disable()
        {
            IsEnabled = false;
        }

        public void Enable()
        {
            IsEnabled = true;
        }

        /// <summary>
        /// Couples the sides' slots again by place: a place keeps its coupler where it still exists.
        /// </summary>
        public void Refresh()
        {
            ProgramSlots left = SlotsOf(EarSide.LEFT_EAR);
            ProgramSlots right = SlotsOf(EarSide.RIGHT_EAR);
            int count = Math.Max(left != null ? left.Count : 0, right != null ? right.Count : 0);

            for (int index = 0; index < count; index++)
            {
                ProgramSlot leftSlot = left != null && index < left.Count ? left[index] : null;
                ProgramSlot rightSlot = right != null && index < right.Count ? right[index] : null;
                if (index < _Couplers.Count)
                {
                    _Couplers[index].Order = index + 1;
                    _Couplers[index].SetSlots(leftSlot, rightSlot);
                    _Couplers[index].RefreshHeaderBuilder();
                }
                else
                {
                    var coupler = new ProgramCoupler(_Session, _StringServiceManager, ProgramType, index + 1, leftSlot, rightSlot);
                    coupler.PropertyChanged += OnCouplerPropertyChanged;
                    _Couplers.Add(coupler);
                }
            }
            while (_Couplers.Count > count)
            {
                ProgramCoupler removed = _Couplers[_Couplers.Count - 1];
                removed.PropertyChanged -= OnCouplerPropertyChanged;
                removed.Dispose();
                _Couplers.RemoveAt(_Couplers.Count - 1);
            }

            if (CouplersChanged != null)
                CouplersChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Copies a place's programs into this controller's place at that index (the comparison's copy of the
        /// selected program), selecting it. False where nothing was copied.
        /// </summary>
        public bool CopyCoupler(int index, ProgramCoupler source)
        {
            if (source == null || index < 0 || index >= _Couplers.Count)
                return false;

            ProgramCoupler target = _Couplers[index];
            bool copied = CopySide(target.LeftSlot, source.LeftSlot, EarSide.LEFT_EAR, null);
            copied |= CopySide(target.RightSlot, source.RightSlot, EarSide.RIGHT_EAR, null);
            if (copied)
            {
                target.RefreshHeaderBuilder();
                target.IsSelected = true;
            }
            return copied;
        }

        /// <summary>
        /// Copies the source place's programs into the target place on the sides given, each target program taking
        /// the source's environment (with the side's suffix where one is given) and settings.
        /// </summary>
        public void CopyProgram(ProgramCoupler target, ProgramCoupler source, EarSide side, string rightSuffix = null, string leftSuffix = null)
        {
            if (target == null || source == null)
                throw new ArgumentNullException("target, source", "Copying a program needs both places.");

            if ((side & EarSide.LEFT_EAR) != 0)
                CopySide(target.LeftSlot, source.LeftSlot, EarSide.LEFT_EAR, leftSuffix);
            if ((side & EarSide.RIGHT_EAR) != 0)
                CopySide(target.RightSlot, source.RightSlot, EarSide.RIGHT_EAR, rightSuffix);
            target.RefreshHeaderBuilder();
        }

        /// <summary>
        /// Moves the source place's programs to the target's place on the sides given, the programs between
        /// moving by one place; the places are coupled again afterwards.
        /// </summary>
        public void MovePrograms(ProgramCoupler target, ProgramCoupler source, EarSide side)
        {
            if (target == null || source == null)
                throw new ArgumentNullException("target, source", "Moving a program needs both places.");

            if ((side & EarSide.LEFT_EAR) != 0)
                MoveSide(SlotsOf(EarSide.LEFT_EAR), source.LeftSlot, target.LeftSlot);
            if ((side & EarSide.RIGHT_EAR) != 0)
                MoveSide(SlotsOf(EarSide.RIGHT_EAR), source.RightSlot, target.RightSlot);
            Refresh();
        }

        /// <summary>
        /// Whether the place's program on that side is a DAI program, the only kind that may follow one.
        /// </summary>
        public bool CanSupportDAI(ProgramCoupler coupler, EarSide side)
        {
            if (coupler == null)
                return false;
            ProgramSlot slot = side == EarSide.LEFT_EAR ? coupler.LeftSlot : side == EarSide.RIGHT_EAR ? coupler.RightSlot : null;
            return IsDai(slot);
        }

        /// <summary>
        /// Moves each side's DAI programs behind its other programs (keeping their order), as DAI programs take
        /// the last places.
        /// </summary>
        public void ReorderDAISlots()
        {
            bool moved = ReorderDAISlots(SlotsOf(EarSide.LEFT_EAR));
            moved |= ReorderDAISlots(SlotsOf(EarSide.RIGHT_EAR));
            if (moved)
                Refresh();
        }

        private static bool ReorderDAISlots(ProgramSlots slots)
        {
            if (slots == null)
                return false;

            bool moved = false;
            int end = slots.FindLastIndex(s => s != null && s.IsActive);
            int index = 0;
            while (index < end)
            {
                int from = index;
                if (IsDai(slots[from]) && slots.Skip(from + 1).Take(end - from).Any(s => s != null && s.IsActive && !IsDai(s)))
                {
                    slots.ShiftPrograms(from, end);
                    end--;
                    moved = true;
                }
                else
                {
                    index++;
                }
            }
            return moved;
        }

        private static bool IsDai(ProgramSlot slot)
        {
            return slot != null && slot.Program != null && slot.Program.IsDaiProgram;
        }

        private static void MoveSide(ProgramSlots slots, ProgramSlot source, ProgramSlot target)
        {
            if (slots == null || source == null || target == null)
                return;
            slots.ShiftPrograms(slots.IndexOf(source), slots.IndexOf(target));
        }

        private bool CopySide(ProgramSlot target, ProgramSlot source, EarSide side, string suffix)
        {
            if (target == null || source == null || !source.IsActive || source.CurrentEnvironment == null || target == source)
                return false;

            string environmentId = source.CurrentEnvironment.ID;
            if (!target.IsActive)
            {
                ProgramSlots holder = HolderOf(side, target);
                if (holder == null || holder.AddNewProgramSetEnvironment(environmentId, target) == null)
                    return false;
            }
            else
            {
                target.SetCurrentEnvironment(environmentId);
            }

            if (!target.Program.Copy(source.Program))
                return false;
            if (!string.IsNullOrEmpty(suffix) && target.CurrentEnvironment != null)
                target.CurrentEnvironment.Suffix = suffix;
            return true;
        }

        /// <summary>
        /// The side's slot list of this controller's kind.
        /// </summary>
        private ProgramSlots SlotsOf(EarSide side)
        {
            ActiveProduct product = _Session.GetActiveProduct(side);
            if (product == null)
                return null;
            switch (ProgramType)
            {
                case ProgramType.Accessory:
                    return product.AccessoryPrograms;
                case ProgramType.Virtual:
                    return product.VirtualPrograms;
                default:
                    return product.AvailablePrograms;
            }
        }

        private ProgramSlots HolderOf(EarSide side, ProgramSlot slot)
        {
            ActiveProduct product = _Session.GetActiveProduct(side);
            if (product == null)
                return null;
            return new[] { product.AvailablePrograms, product.AccessoryPrograms, product.VirtualPrograms }.FirstOrDefault(l => l != null && l.Contains(slot));
        }

        /// <summary>
        /// One place selected at a time; the selection tells the listeners.
        /// </summary>
        private void OnCouplerPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            ProgramCoupler coupler = sender as ProgramCoupler;
            if (e.PropertyName != "IsSelected" || coupler == null || !coupler.IsSelected)
                return;

            foreach (ProgramCoupler other in _Couplers)
            {
                if (other != coupler)
                    other.IsSelected = false;
            }
            if (CouplerSelected != null)
                CouplerSelected(coupler, EventArgs.Empty);
        }

        public void Dispose()
        {
            foreach (ProgramCoupler coupler in _Couplers)
            {
                coupler.PropertyChanged -= OnCouplerPropertyChanged;
                coupler.Dispose();
            }
            _Couplers.Clear();
        }
    }
}
