/*
 * Program slot that wraps another IUIProgramSlot. It reads its available environments, program
 * presence, side and slot type live from the wrapped slot, while the environment id, display name
 * and program come from the constructor or from setters. The program index is fixed at 8, and
 * asking for a display name id throws.
 */
using System;
using System.Collections.Generic;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.XPlatform.Common;
using SharedCommon = CyveZo.Fuse3.Shared.Common;

namespace CyveZo.Fuse2.ProgramStrip.Support
{
    public class DummyProgramSlot : IUIProgramSlot
    {
        #region Members

        /// <summary>
        /// The wrapped slot; the constructor rejects null, so members that forward to it can always
        /// dereference it.
        /// </summary>
        private IUIProgramSlot _ClonedProgramSlot;

        #endregion

        #region Constructor

        public DummyProgramSlot(IUIProgramSlot programSlot, IUIProgram uiProgram)
        {
            if (programSlot == null)
            {
                throw new ArgumentNullException(nameof(programSlot), "program slot cannot be null");
            }

            _ClonedProgramSlot = programSlot;

            // A non-null uiProgram must also implement IDummyUIProgram. Otherwise the as-cast
            // yields null and reading IsActivated throws a NullReferenceException.
            if (uiProgram != null)
            {
                UIProgram = uiProgram;
                // The environment id is copied only from an activated program; otherwise it keeps
                // its default of 0.
                if ((UIProgram as IDummyUIProgram).IsActivated)
                {
                    EnvironmentId = uiProgram.EnvironmentId;
                }
            }

            ProgramIndex = 8;
        }
        #endregion


        #region IUIProgramSlot implementation

        public Dictionary<short, string> AvailableEnvironments => _ClonedProgramSlot.AvailableEnvironments;

        public string EnvironmentDescriptionStringId { get; set; }

        public short EnvironmentId { get; set; }

        public bool HasProgramOnSlot => _ClonedProgramSlot.HasProgramOnSlot;

        public string ProgramDisplayName { get; set; }

        public int ProgramDisplayNameLength { get; }

        /// <summary>
        /// This program will always have 8 as program index.
        /// </summary>
        public int ProgramIndex { get; }

        /// <summary>
        /// This property will always reflect the the side of the owner program slot
        /// </summary>
        public EarSide Side => _ClonedProgramSlot.Side;

        /// <summary>
        /// Keeps the pointer to the programm created from the dummy program
        /// </summary>
        public IUIProgram UIProgram { get; }

        public SharedCommon.UIProgramSlotType SlotType => _ClonedProgramSlot.SlotType;

        /// <summary>
        /// Always throws NotSupportedException, so code that handles slots in general must not call
        /// this on a DummyProgramSlot.
        /// </summary>
        public string GetDisplayNameIdFromEnvironment()
        {
            throw new NotSupportedException("A dummy program slot has no display name id.");
        }

        #endregion IUIProgramSlot implementation
    }
}
