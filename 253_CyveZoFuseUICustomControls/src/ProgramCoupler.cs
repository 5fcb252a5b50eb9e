using System;
using System.ComponentModel;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.Library.StringService;

namespace CyveZo.Fuse.UI.CustomControls
{
    /// <summary>
    /// One program place of the fitting: the left and right instruments' slots at the same place (used by
    /// the program tabs, paste, re-order and comparison). Order is the place counted
    /// from 1; a side the fitting lacks has no slot.
    /// </summary>
    public class ProgramCoupler : INotifyPropertyChanged, IDisposable
    {
        private const string AutoPhoneType = "Magnet";

        private readonly ISession _Session;
        private readonly IStringServiceManager _StringServiceManager;
        private HeaderBuilder _HeaderBuilder;
        private bool _IsSelected;

        public event PropertyChangedEventHandler PropertyChanged;

        public ProgramCoupler(ISession session, IStringServiceManager strManager, ProgramType programType, int order, ProgramSlot leftSlot, ProgramSlot rightSlot)
        {
            if (session == null)
                throw new ArgumentNullException("session", "A coupler needs the session.");

            _Session = session;
            _StringServiceManager = strManager;
            ProgramType = programType;
            Order = order;
            LeftSlot = leftSlot;
            RightSlot = rightSlot;
        }

        public ProgramType ProgramType { get; private set; }

        public int Order { get; set; }

        public ProgramSlot LeftSlot { get; private set; }

        public ProgramSlot RightSlot { get; private set; }

        public bool CanAutoRelate { get; set; }

        /// <summary>
        /// A place holds a program where either side's slot holds one.
        /// </summary>
        public bool IsActive
        {
            get { return (LeftSlot != null && LeftSlot.IsActive) || (RightSlot != null && RightSlot.IsActive); }
        }

        public bool IsSelected
        {
            get { return _IsSelected; }
            set
            {
                if (_IsSelected != value)
                {
                    _IsSelected = value;
                    NotifyChange("IsSelected");
                }
            }
        }

        /// <summary>
        /// Every side with a slot is on a wireless instrument.
        /// </summary>
        public bool IsWireless
        {
            get
            {
                if (LeftSlot == null && RightSlot == null)
                    return false;
                return (LeftSlot == null || IsWirelessSide(EarSide.LEFT_EAR)) && (RightSlot == null || IsWirelessSide(EarSide.RIGHT_EAR));
            }
        }

        /// <summary>
        /// The auto-phone accessory program on both ears while the ear-to-ear fitting is on: its two sides go together.
        /// </summary>
        public bool IsE2eAutoPhone
        {
            get { return IsAutoPhoneCoupler() && LeftSlot != null && RightSlot != null && _Session.IsE2EEnabledFittingInProgress(); }
        }

        /// <summary>
        /// The place's name over both sides (its header builder's name).
        /// </summary>
        public ObjectNameBuilder EnvironmentHeader
        {
            get
            {
                if (_HeaderBuilder == null)
                {
                    _HeaderBuilder = new HeaderBuilder(new HeaderSide(LeftSlot), new HeaderSide(RightSlot), _StringServiceManager);
                    _HeaderBuilder.PropertyChanged += OnHeaderChanged;
                }
                return _HeaderBuilder.Name ?? new ObjectNameBuilder();
            }
        }

        public string Name
        {
            get { return EnvironmentHeader.ToString(); }
        }

        public bool IsAutoPhoneCoupler()
        {
            return (LeftSlot != null && LeftSlot.AutoProgramType == AutoPhoneType) || (RightSlot != null && RightSlot.AutoProgramType == AutoPhoneType);
        }

        public bool CanSetLeftToCurrentEnvironment(ProgramSlot source)
        {
            return CanSetToCurrentEnvironment(LeftSlot, source);
        }

        public bool CanSetRightToCurrentEnvironment(ProgramSlot source)
        {
            return CanSetToCurrentEnvironment(RightSlot, source);
        }

        /// <summary>
        /// Builds the header again over the slots' current environments (on its next read).
        /// </summary>
        public void RefreshHeaderBuilder()
        {
            ReleaseHeaderBuilder();
            NotifyChange("EnvironmentHeader");
        }

        /// <summary>
        /// Deletes the place's programs on the sides given (both where none is), the current program moving to the
        /// first program left.
        /// </summary>
        public void InvokeDelete(EarSide side = EarSide.BOTH_EARS)
        {
            if ((side & EarSide.LEFT_EAR) != 0)
                DeleteProgram(LeftSlot, EarSide.LEFT_EAR);
            if ((side & EarSide.RIGHT_EAR) != 0)
                DeleteProgram(RightSlot, EarSide.RIGHT_EAR);
            IsSelected = false;
            NotifyChange("IsActive");
            RefreshHeaderBuilder();
        }

        internal void SetSlots(ProgramSlot leftSlot, ProgramSlot rightSlot)
        {
            if (LeftSlot == leftSlot && RightSlot == rightSlot)
                return;
            LeftSlot = leftSlot;
            RightSlot = rightSlot;
            NotifyChange("IsActive");
        }

        private void DeleteProgram(ProgramSlot slot, EarSide side)
        {
            if (slot == null || !slot.IsActive)
                return;

            ActiveProduct product = _Session.GetActiveProduct(side);
            Program deleted = slot.Program;
            slot.ClearProgram();
            if (product != null && product.CurrentProgram == deleted && product.AvailablePrograms != null)
            {
                ProgramSlot first = product.AvailablePrograms.Find(s => s != null && s.IsActive);
                product.CurrentProgram = first != null ? first.Program : null;
            }
        }

        private bool IsWirelessSide(EarSide side)
        {
            ActiveProduct product = _Session.GetActiveProduct(side);
            return product != null && product.IsWireless;
        }

        /// <summary>
        /// The target side exists and offers the source's environment (visible, or its invisible ones allowed).
        /// </summary>
        private static bool CanSetToCurrentEnvironment(ProgramSlot target, ProgramSlot source)
        {
            if (target == null || source == null || source.CurrentEnvironment == null || target.Environments == null)
                return false;
            string id = source.CurrentEnvironment.ID;
            return target.Environments.Exists(e => e.ID == id && (e.IsVisible || target.IsInvisibleEnvironmentsAllowed));
        }

        private void OnHeaderChanged(object sender, PropertyChangedEventArgs e)
        {
            NotifyChange("EnvironmentHeader");
        }

        private void NotifyChange(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        private void ReleaseHeaderBuilder()
        {
            if (_HeaderBuilder != null)
            {
                _HeaderBuilder.PropertyChanged -= OnHeaderChanged;
                _HeaderBuilder.Dispose();
                _HeaderBuilder = null;
            }
        }

        public void Dispose()
        {
            ReleaseHeaderBuilder();
        }
    }
}
