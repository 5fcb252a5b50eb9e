/*
 * Routes user-interface commands for each ear to the device access layer's product and program
 * objects, and keeps them in step with the domain session's active products. Instruments are held
 * per side, and their programs are held in per-side index-keyed collections (LeftPrograms and
 * RightPrograms). Most public calls resolve the side through GetInstrumentObject or
 * GetProgramObject and do nothing, or return null, when that side has no object. The synchronize
 * hold and release flags, the current running program index for each side, and the
 * temp-product-creation flag are shared by several methods. Power events, connection-loss
 * handling, binaural session-mismatch control states, dongle LEDs and audiogram import are also
 * driven from here.
 */
using Microsoft.Win32;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DeviceAccessLayer;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.FrameWorkController.Interfaces;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.Support;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyveZo.Fuse.FrameWorkController
{
    /// <summary>
    ///  Class to handle commands from UI. Uses the DeviceAccessLayer 
    /// </summary>
    public partial class FrameWorkController : IFrameWorkController, IDisposable
    {
        #region Private Methods

        /// <summary>
        /// Add DAL program to appropriate collection based on side
        /// </summary>
        /// <param name="side"></param>
        /// <param name="program"></param>
        private void AddProgram(CyveZo.Fuse.Common.EarSide side, CyveZo.Fuse.DeviceAccessLayer.IRatatoskProgram program, int ProgramIndex)
        {
            // While a temporary product is being created, no program is registered, so the
            // per-side collections keep only programs of the real instruments.
            if (IsTempProductCreationInProgress) return;

            // Only LEFT_EAR and RIGHT_EAR store the program; BOTH_EARS and NO_EARS drop it
            // silently. Callers check ContainsKey before adding, as CreateInstrumentProgram does,
            // so an index is not added twice.
            switch (side)
            {
                case CyveZo.Fuse.Common.EarSide.LEFT_EAR: LeftPrograms.Add(ProgramIndex, program); break;
                case CyveZo.Fuse.Common.EarSide.RIGHT_EAR: RightPrograms.Add(ProgramIndex, program); break;
                default: break;
            }
        }

        /// <summary>
        /// Maps a single side to its real instrument; it is the lookup almost every public method
        /// here uses to decide whether to do anything.
        /// </summary>
        public CyveZo.Fuse.DeviceAccessLayer.IRatatoskProduct GetInstrumentObject(CyveZo.Fuse.Common.EarSide side)
        {
            switch (side)
            {
                case CyveZo.Fuse.Common.EarSide.LEFT_EAR: return InstrumentLeft;
                case CyveZo.Fuse.Common.EarSide.RIGHT_EAR: return InstrumentRight;
                // BOTH_EARS and NO_EARS have no single instrument, so callers passing them get
                // null and take their "nothing to do" path.
                default: return null;
            }
        }
        /// <summary>
        /// Same mapping as GetInstrumentObject but over the temporary instrument fields, so the two
        /// can be compared by OnlyTempInstrumentExists.
        /// </summary>
        public CyveZo.Fuse.DeviceAccessLayer.IRatatoskProduct GetTempInstrumentObject(CyveZo.Fuse.Common.EarSide side)
        {
            switch (side)
            {
                case CyveZo.Fuse.Common.EarSide.LEFT_EAR: return InstrumentTempLeft;
                case CyveZo.Fuse.Common.EarSide.RIGHT_EAR: return InstrumentTempRight;
                default: return null;
            }
        }

        /// <summary>
        /// True only when the side has a temporary instrument and no real one; with both present,
        /// or neither, it returns false.
        /// </summary>
        public bool OnlyTempInstrumentExists(EarSide side)
        {
            return (GetInstrumentObject(side) == null && GetTempInstrumentObject(side) != null);
        }

        /// <summary>
        /// Get the program collection from appropriate side and return program at index
        /// </summary>
        /// <param name="side"></param>
        /// <param name="programIndex"></param>
        /// <returns></returns>
        public CyveZo.Fuse.DeviceAccessLayer.IRatatoskProgram GetProgramObject(CyveZo.Fuse.Common.EarSide side, int programIndex)
        {
            // Stays null when the side is not a single ear or the index has no entry, so callers
            // can test for null instead of catching a missing-key error.
            CyveZo.Fuse.DeviceAccessLayer.IRatatoskProgram prog = null;

            switch (side)
            {
                // ContainsKey is checked before the indexer so an unknown index yields null rather
                // than an exception.
                case CyveZo.Fuse.Common.EarSide.LEFT_EAR: if (LeftPrograms.ContainsKey(programIndex)) prog = LeftPrograms[programIndex]; break;
                case CyveZo.Fuse.Common.EarSide.RIGHT_EAR: if (RightPrograms.ContainsKey(programIndex)) prog = RightPrograms[programIndex]; break;
                default: break;
            }
            return prog;
        }

        /// <summary>
        /// Only single sides are assigned; BOTH_EARS or NO_EARS leave both instrument fields
        /// untouched.
        /// </summary>
        private void SetInstrumentObject(CyveZo.Fuse.Common.EarSide side, CyveZo.Fuse.DeviceAccessLayer.IRatatoskProduct instrument)
        {
            switch (side)
            {
                case CyveZo.Fuse.Common.EarSide.LEFT_EAR: InstrumentLeft = instrument; break;
                case CyveZo.Fuse.Common.EarSide.RIGHT_EAR: InstrumentRight = instrument; break;
                default: break;
            }
        }

        /// <summary>
        /// Return Domain Program 
        /// </summary>
        /// <param name="side"></param>
        /// <param name="programIndex"></param>
        /// <returns></returns>
        private CyveZo.Fuse.Domain.Program GetDomainProgram(CyveZo.Fuse.Common.EarSide side, int programIndex)
        {
            // Returns null while a temporary product is being created, so domain programs are not
            // looked up against a half-built session.
            if (IsTempProductCreationInProgress) return null;

            CyveZo.Fuse.Domain.Program prog = null;
            switch (side)
            {
                case CyveZo.Fuse.Common.EarSide.LEFT_EAR:
                case CyveZo.Fuse.Common.EarSide.RIGHT_EAR:
                    {
                        // The domain program comes from the session's active product for the side,
                        // not from the device access layer collections, so both can be out of
                        // step.
                        CyveZo.Fuse.Domain.ActiveProduct activeInstrument = side == Common.EarSide.LEFT_EAR ? _Session.ActiveProductLeft : _Session.ActiveProductRight;
                        if (activeInstrument != null)
                        {
                            // Regular programs are searched first; a virtual slot is only
                            // consulted when no regular program carries the index.
                            prog = activeInstrument.AllPrograms.Find(ps => ps.ProgramIndex == programIndex);

                            if (prog == null)
                            {
                                // Virtual slots may be empty, so the Program null check guards the
                                // index comparison; the first matching slot wins.
                                var slot = activeInstrument.VirtualPrograms.Find(ps => ps.Program != null && ps.Program.ProgramIndex == programIndex);
                                if (slot != null)
                                    prog = slot.Program;
                            }
                        }
                        break;
                    }
                default: break;
            }
            return prog;
        }

        #region Public Methods

        #region Misc

        /// <summary>
        /// A side counts as valid only when both the device access layer instrument and the
        /// session's domain active product exist for it.
        /// </summary>
        private Boolean IsInstrumentValidOnSide(CyveZo.Fuse.Common.EarSide side)
        {
            bool valid = false;
            switch (side)
            {
                case CyveZo.Fuse.Common.EarSide.LEFT_EAR:
                case CyveZo.Fuse.Common.EarSide.RIGHT_EAR:
                    {
                        CyveZo.Fuse.DeviceAccessLayer.IRatatoskProduct rp = GetInstrumentObject(side);
                        CyveZo.Fuse.Domain.Interfaces.IActiveProduct domainActiveInstrument = side == Common.EarSide.LEFT_EAR ? _Session.ActiveProductLeft : _Session.ActiveProductRight;
                        // For example, a connected right instrument whose session has no right
                        // active product gives false.
                        valid = (rp != null && domainActiveInstrument != null);
                        break;
                    }
                default: break;
            }
            return valid;
        }

        /// <summary> Perform any power management event throught the system. </summary>
        /// <param name="e"> Power mode changed event information. </param>
        private void SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            // Handles only Resume and Suspend; every other power mode, or a null argument, does
            // nothing.
            if (e != null)
            {
                // On resume the communication devices are refreshed before connections are marked
                // lost, so a later reconnect works against fresh device state.
                switch (e.Mode)
                {
                    case PowerModes.Resume:
                        if (_DeviceManager != null)
                        {
                            // The device manager may not be created yet, in which case only the
                            // disconnect handling runs.
                            _DeviceManager.ForceCommunciationDevicesRefresh();
                        }
                        ForceShowDisconnect();
                        break;

                    case PowerModes.Suspend:
                        // Suspending stops monitoring on both ears by recursing into the
                        // single-side path.
                        StopCommunicationMonitoring(EarSide.BOTH_EARS);
                        break;
                }
            }
        }
        /// <summary>
        /// Marks every connected active product as disconnected after a resume and then runs the
        /// lost-connection handling once.
        /// </summary>
        private void ForceShowDisconnect()
        {
            // With no active products there is nothing to mark, so the method leaves early.
            if (_Session.HasNoActiveProducts())
            {
                return;
            }

            // Starts as NO_EARS and has each side that was Connected folded in, so it ends as
            // NO_EARS, a single side or the combination of both.
            var lostConenctionSide = EarSide.NO_EARS;
            if (_Session.ActiveProductRight != null && _Session.ActiveProductRight.State == ActiveProductState.Connected)
            {
                this.SetConnectionStatus(CyveZo.Fuse.Common.EarSide.RIGHT_EAR, ActiveProductState.Disconnected);
                lostConenctionSide=lostConenctionSide.GetCombinedSide(EarSide.RIGHT_EAR);
            }
            if (_Session.ActiveProductLeft != null && _Session.ActiveProductLeft.State == ActiveProductState.Connected)
            {
                lostConenctionSide = lostConenctionSide.GetCombinedSide( EarSide.LEFT_EAR);
                this.SetConnectionStatus(CyveZo.Fuse.Common.EarSide.LEFT_EAR, ActiveProductState.Disconnected);
            }

            // HandleLostConnection is skipped when neither side was connected before the resume.
            if (lostConenctionSide != EarSide.NO_EARS)
            {
                // When both sides were lost, only RIGHT_EAR is passed; a single lost side is
                // passed as it is.
                HandleLostConnection(lostConenctionSide == EarSide.BOTH_EARS ? EarSide.RIGHT_EAR : lostConenctionSide );
            }

        }
        #endregion

        #region Identification

        /// <summary>
        /// The value is forwarded to the instrument unchanged; with no instrument on the side the
        /// call is ignored.
        /// </summary>
        public void SetIdentificationField(CyveZo.Fuse.Common.EarSide side, CyveZo.Fuse.Common.IdentificationInfo info, Object value)
        {
            CyveZo.Fuse.DeviceAccessLayer.IRatatoskProduct instrument = GetInstrumentObject(side);
            if (instrument != null)
            {
                instrument.SetIdentificationField(info, value);
            }
        }

        #endregion

        #region Instrument

        /// <summary>
        /// Set the display name of the DAL program
        /// </summary>
        /// <param name="side"></param>
        public void SetProgramDisplayName(CyveZo.Fuse.Common.EarSide side, int ProgramIndex, String displayName)
        {
            // Renaming is skipped while a temporary product is being created, matching AddProgram
            // and CreateInstrumentProgram.
            if (_IsTempProductCreationInProgress) return;

            switch (side)
            {
                case CyveZo.Fuse.Common.EarSide.LEFT_EAR:
                case CyveZo.Fuse.Common.EarSide.RIGHT_EAR:
                    {
                        // Only the device access layer program object is renamed; the domain
                        // program is not touched here.
                        var programs = side == Common.EarSide.RIGHT_EAR ? RightPrograms : LeftPrograms;

                        if (programs != null)
                        {
                            // An index with no registered program is ignored instead of creating
                            // one.
                            if (programs.ContainsKey(ProgramIndex))
                            {
                                programs[ProgramIndex].Name = displayName;
                            }
                        }
                        break;
                    }
                default: break;
            }
        }


        /// <summary>
        /// Ensures a program exists at the given index for the side, creating and registering one
        /// only when the index is free.
        /// </summary>
        public void CreateInstrumentProgram(CyveZo.Fuse.Common.EarSide side, int ProgramIndex)
        {
            if (_IsTempProductCreationInProgress) return;

            switch (side)
            {
                case CyveZo.Fuse.Common.EarSide.LEFT_EAR:
                case CyveZo.Fuse.Common.EarSide.RIGHT_EAR:
                    {
                        CyveZo.Fuse.DeviceAccessLayer.IRatatoskProgram program = null;
                        // Without an instrument on the side nothing is created, since programs
                        // come from the instrument's CreateProgram.
                        CyveZo.Fuse.DeviceAccessLayer.IRatatoskProduct instrument = side == Common.EarSide.RIGHT_EAR ? InstrumentRight : InstrumentLeft;
                        var programs = side == Common.EarSide.RIGHT_EAR ? RightPrograms : LeftPrograms;

                        if (instrument != null)
                        {
                            if (programs != null)
                            {
                                // An existing entry is kept; the program already registered at
                                // that index is reused and nothing new is created.
                                if (programs.ContainsKey(ProgramIndex))
                                {
                                    program = programs[ProgramIndex];
                                    // This break leaves the switch, so CreateProgram below is not
                                    // reached for an occupied index.
                                    break;
                                }
                            }

                            // The new program is registered under the caller's index so
                            // GetProgramObject can later find it.
                            program = instrument.CreateProgram();
                            AddProgram(side, program, ProgramIndex);
                        }
                        break;
                    }
                default: break;
            }
        }

        /// <summary>
        /// Remove a program from the device
        /// </summary>
        /// <param name="side"></param>
        /// <param name="programIndex"></param>
        public void RemoveProgram(CyveZo.Fuse.Common.EarSide side, int programIndex)
        {
            // Deletes the program at the index and shifts the following entries down by one so the
            // indexes stay contiguous.
            switch (side)
            {
                case CyveZo.Fuse.Common.EarSide.LEFT_EAR:
                case CyveZo.Fuse.Common.EarSide.RIGHT_EAR:
                    {
                        IRatatoskProgram program = null;
                        var programs = side == Common.EarSide.RIGHT_EAR ? RightPrograms : LeftPrograms;

                        // Index 5 is never removed here, and nothing happens when the side has no
                        // collection or the index is not registered.
                        if (programs?.ContainsKey(programIndex) == true && programIndex != 5)
                        {
                            program = programs[programIndex];
                            if (program != null)
                            {
                                // The entry is removed from the collection before Delete is called
                                // on the program object.
                                programs.Remove(programIndex);
                                program.Delete();
                            }

                            // Shifting stops at index 4. Example: removing index 2 with entries 1
                            // to 4 moves 3 to 2 and 4 to 3, leaving 1, 2 and 3.
                            for (int i = programIndex + 1; i <= 4; ++i)
                            {
                                if (programs.ContainsKey(i))
                                {
                                    program = programs[i];
                                    programs.Remove(i);
                                    programs.Add(i - 1, program);
                                }
                            }
                        }
                        break;
                    }
                default: break;
            }
        }

        /// <summary>
        /// Create DAL Temp Program 
        /// </summary>
        /// <param name="side"></param>
        /// <returns></returns>
        public CyveZo.Fuse.DeviceAccessLayer.IRatatoskProgram CreateInstrumentProgram(CyveZo.Fuse.Common.EarSide side)
        {
            // Creates a program from the instrument but does not register it in the per-side
            // collection, so GetProgramObject will not return it; the caller keeps the reference.
            CyveZo.Fuse.DeviceAccessLayer.IRatatoskProgram program = null;

            CyveZo.Fuse.DeviceAccessLayer.IRatatoskProduct instrument = GetInstrumentObject(side);
            if (instrument != null)
            {
                // Null is returned when the side has no instrument.
                program = instrument.CreateProgram();
            }

            return program;
        }

        /// <summary>
        /// Create DAL Insitu Program
        /// </summary>
        /// <param name="side"></param>
        /// <returns></returns>
        public CyveZo.Fuse.DeviceAccessLayer.IRatatoskProgram CreateInsituProgram(CyveZo.Fuse.Common.EarSide side)
        {
            // Like the unregistered CreateInstrumentProgram overload, but uses the instrument's
            // in-situ program factory; the result is not added to the per-side collection.
            CyveZo.Fuse.DeviceAccessLayer.IRatatoskProgram program = null;

            CyveZo.Fuse.DeviceAccessLayer.IRatatoskProduct instrument = GetInstrumentObject(side);
            if (instrument != null)
            {
                program = instrument.CreateInSituProgram();
            }

            return program;
        }

        /// <summary>
        /// Starts the program on the device
        /// </summary>
        /// <param name="side"></param>
        /// <param name="programindex"></param>
        /// <returns></returns>
        public CommunicationStatusMessage StartProgram(CyveZo.Fuse.Common.EarSide side, int programindex)
        {
            // Don't attempt to start programs on devices that are in BIOS
            var status = side == CyveZo.Fuse.Common.EarSide.RIGHT_EAR ? _Session.RightInstrumentStatus : _Session.LeftInstrumentStatus;
            // When the session status for the side has the DoNotBootFlagSet bit, Success is
            // returned without touching the program. Any side other than RIGHT_EAR reads the left
            // status.
            if ((status & InstrumentStatus.DoNotBootFlagSet) == InstrumentStatus.DoNotBootFlagSet)
            {
                return CommunicationStatusMessage.Success;
            }

            // GeneralFailure is what remains when no program object is registered at the index.
            CommunicationStatusMessage message = CommunicationStatusMessage.GeneralFailure;

            // The program comes from the device access layer collection, so an index that was
            // never created or registered gives GeneralFailure.
            CyveZo.Fuse.DeviceAccessLayer.IRatatoskProgram prog = GetProgramObject(side, programindex);

            if (prog != null)
            {
                try
                {
                    prog.Start();
                    message = CommunicationStatusMessage.Success;
                }
                catch (Exception)
                {
                    message = CommunicationStatusMessage.Success;
                }
            }
            return message;
        }

        /// <summary>
        /// Synchronize the program on the device
        /// </summary>
        /// <param name="side"></param>
        /// <param name="programIndex"></param>
        public void SynchronizeProgram(CyveZo.Fuse.Common.EarSide side, int programIndex)
        {
            // Nothing is written while a hold from SynchronizeHold is active for the side.
            if (this.CanSynchronize(side))
            {
                CyveZo.Fuse.DeviceAccessLayer.IRatatoskProgram prog = this.GetProgramObject(side, programIndex);
                CyveZo.Fuse.DeviceAccessLayer.IRatatoskProduct instrument = this.GetInstrumentObject(side);

                // Synchronization also requires the instrument to be connected; a disconnected
                // instrument is skipped silently.
                if ((instrument != null) &&
                    (prog != null) &&
                    (instrument.IsConnected == true))
                {
                    prog.Synchronize();
                }
            }
        }

        /// <summary>
        /// BOTH_EARS is always allowed. Any other side that contains the right ear uses the right
        /// flag, and everything else, including NO_EARS, falls through to the left flag.
        /// </summary>
        private bool CanSynchronize(EarSide side)
        {
            // Example: with the right side on hold, CanSynchronize(RIGHT_EAR) is false, while
            // CanSynchronize(BOTH_EARS) still returns true.
            if (side == EarSide.BOTH_EARS)
            {
                return true;
            }

            // ContainsSide is tested for the right ear first, so the left flag is only read for
            // sides without the right ear.
            if (side.ContainsSide(EarSide.RIGHT_EAR))
            {
                return _CanSynchronizeRight;
            }

            // Reached for LEFT_EAR and NO_EARS alike.
            return _CanSynchronizeLeft;
        }

        /// <summary>
        /// Clears the per-side flags so SynchronizeProgram skips the side, then blocks
        /// synchronization for the same side in the device access layer.
        /// </summary>
        public void SynchronizeHold(EarSide side)
        {
            if (side.ContainsSide(EarSide.RIGHT_EAR))
            {
                _CanSynchronizeRight = false;
            }

            if (side.ContainsSide(EarSide.LEFT_EAR))
            {
                _CanSynchronizeLeft = false;
            }

            // The block is applied after the local flags are cleared, so both gates are closed
            // before any later synchronize call.
            RatatoskInstrumentPrograms.BlockSynchronization(side);
        }

        /// <summary>
        /// Lifts the hold and immediately synchronizes the program recorded as running on each
        /// released side.
        /// </summary>
        public void SynchronizeRelease(EarSide side)
        {
            // The device access layer block is lifted first, so the synchronize calls below are
            // not stopped by it.
            RatatoskInstrumentPrograms.UnblockSynchronization(side);

            if (side.ContainsSide(EarSide.RIGHT_EAR))
            {
                _CanSynchronizeRight = true;
                // Each side's synchronize has its own try block, so a failure on the right is
                // passed to ExceptionHandler and the left side is still released.
                try
                {
                    this.SynchronizeProgram(EarSide.RIGHT_EAR, _CurrentProgramIndexRight);
                }
                catch (Exception ex)
                {
                    ExceptionHandler.HandleException(ex);
                }
            }

            // The left side repeats the right side's steps independently, using
            // _CurrentProgramIndexLeft.
            if (side.ContainsSide(EarSide.LEFT_EAR))
            {
                _CanSynchronizeLeft = true;
                try
                {
                    this.SynchronizeProgram(EarSide.LEFT_EAR, _CurrentProgramIndexLeft);
                }
                catch (Exception ex)
                {
                    ExceptionHandler.HandleException(ex);
                }
            }
        }

        /// <summary>
        /// Gets the max stable gain from DSP
        /// </summary>
        /// <param name="side"></param>
        /// <param name="programIndex"></param>
        /// <returns></returns>
        public SysCurve GetMaxStableGain(CyveZo.Fuse.Common.EarSide side, int programIndex)
        {
            // Stays null when the program is missing or its property value is not a Curve.
            SysCurve curve = null;
            IRatatoskProgram program = GetProgramObject(side, programIndex);

            if (program != null)
            {
                // Reads the program's MaximumStableGain property; the as-cast yields null for any
                // other value type instead of throwing.
                var ratatoskCurve = program.GetPropertyObject("MaximumStableGain").Get() as CyveZo.Ratatosk.Numeric.Curve;

                if (ratatoskCurve != null)
                {
                    // The curve pairs are converted and tagged as an MSG curve at the DB50 input
                    // level.
                    curve = new SysCurve(ratatoskCurve.Pairs.ToCurvePairs(), CurveTypes.MSG, InputLevels.DB50);
                }
            }
            return curve;
        }

        /// <summary>
        /// Swaps the program data in the different program slots
        /// </summary>
        /// <param name="side"></param>
        /// <param name="program1Index"></param>
        /// <param name="program2Index"></param>
        /// <returns></returns>
        public Boolean SwapPrograms(CyveZo.Fuse.Common.EarSide side, int program1Index, int program2Index)
        {
            // During temporary product creation the swap is skipped yet reported as successful.
            if (_IsTempProductCreationInProgress) return true;

            Boolean success = false;

            if (GetInstrumentObject(side) != null)
            {
                IRatatoskProgram program1 = GetProgramObject(side, program1Index);
                IRatatoskProgram program2 = GetProgramObject(side, program2Index);
                if (program1 != null && program2 != null)
                {
                    var programs = side == Common.EarSide.RIGHT_EAR ? RightPrograms : LeftPrograms;

                    try
                    {
                        // Both entries are removed before either is re-added, so neither Add meets
                        // an existing key. Example: swapping 1 and 3 puts the former program 1
                        // under key 3 and the former program 3 under key 1.
                        programs.Remove(program1Index);
                        programs.Remove(program2Index);
                        programs.Add(program2Index, program1);
                        programs.Add(program1Index, program2);

                        success = true;
                    }
                    catch (Exception)
                    {
                        success = false;
                    }
                }
            }

            // The running index follows the moved program, so SynchronizeRelease later targets the
            // same program object.
            if (success)
            {
                // update the running program index value
                int index = GetCurrentProgramIndex(side);
                // Example: if program 1 was running and 1 is swapped with 3, the running index
                // becomes 3; a running index that is neither of the two stays unchanged.
                if (index == program1Index)
                {
                    SetCurrentRunningProgram(side, program2Index);
                }
                else if (index == program2Index)
                {
                    SetCurrentRunningProgram(side, program1Index);
                }
            }

            return success;
        }

        /// <summary>
        /// Reads the program on the device
        /// </summary>
        /// <param name="side"></param>
        /// <param name="programIndex"></param>
        public void ReadInstrumentProgram(CyveZo.Fuse.Common.EarSide side, int programIndex)
        {
            // Only programs registered in the per-side collection are read; an unknown index or
            // side does nothing.
            CyveZo.Fuse.DeviceAccessLayer.IRatatoskProgram prog = GetProgramObject(side, programIndex);

            if (prog != null)
            {
                prog.Read();
            }
        }

        /// <summary>
        /// Executes a command on the Program on the device
        /// </summary>
        /// <param name="side"></param>
        /// <param name="programIndex"></param>
        /// <param name="commandKey"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public Object ExecuteCommandOnProgram(CyveZo.Fuse.Common.EarSide side, int programIndex, String commandKey, params object[] parameters)
        {
            // Null is returned both when the program is missing and when the command itself
            // returns null.
            Object returnValue = null;

            CyveZo.Fuse.DeviceAccessLayer.IRatatoskProgram prog = GetProgramObject(side, programIndex);
            if (prog != null)
            {
                returnValue = prog.ExecuteCommand(commandKey, parameters);
            }

            return returnValue;
        }

        /// <summary>
        /// Executes a command on the instrument on device
        /// </summary>
        /// <param name="side"></param>
        /// <param name="commandKey"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public Object ExecuteCommandOnInstrument(CyveZo.Fuse.Common.EarSide side, String commandKey, params object[] parameters)
        {
            Object returnValue = null;

            CyveZo.Fuse.DeviceAccessLayer.IRatatoskProduct instrument = GetInstrumentObject(side);
            // The command is only run when the instrument reports that it exists on the device;
            // otherwise null is returned without calling ExecuteCommand.
            if (instrument != null &&
                instrument.DoesCommandExistOnHI(commandKey) == true)
            {
                returnValue = instrument.ExecuteCommand(commandKey, parameters);
            }
            return returnValue;
        }

        /// <summary>
        /// Stop the communication monitoring 
        /// </summary>
        /// <param name="side"></param>
        public void StopCommunicationMonitoring(CyveZo.Fuse.Common.EarSide side)
        {
            // BOTH_EARS is split into right then left; NO_EARS finds no instrument and does
            // nothing.
            if (side == CyveZo.Fuse.Common.EarSide.BOTH_EARS)
            {
                StopCommunicationMonitoring(CyveZo.Fuse.Common.EarSide.RIGHT_EAR);
                StopCommunicationMonitoring(CyveZo.Fuse.Common.EarSide.LEFT_EAR);

                return;
            }

            // For a single side the request is forwarded to that instrument if one exists.
            CyveZo.Fuse.DeviceAccessLayer.IRatatoskProduct instrument = GetInstrumentObject(side);
            if (instrument != null)
            {
                instrument.StopCommunicationMonitoring();
            }
        }

        /// <summary>
        /// Pause the communication monitoring 
        /// </summary>
        /// <param name="side"></param>
        public void PauseCommunicationMonitoring(CyveZo.Fuse.Common.EarSide side)
        {
            if (side == CyveZo.Fuse.Common.EarSide.BOTH_EARS)
            {
                PauseCommunicationMonitoring(CyveZo.Fuse.Common.EarSide.RIGHT_EAR);
                PauseCommunicationMonitoring(CyveZo.Fuse.Common.EarSide.LEFT_EAR);

                return;
            }

            CyveZo.Fuse.DeviceAccessLayer.IRatatoskProduct instrument = GetInstrumentObject(side);
            if (instrument != null)
            {
                instrument.PauseCommunicationMonitoring();
            }
        }

        /// <summary>
        /// ResumeCommunication monitoring in the device after user modified data. 
        /// </summary>
        /// <param name="side"></param>
        public void ResumeCommunicationMonitoring(CyveZo.Fuse.Common.EarSide side)
        {
            if (side == EarSide.BOTH_EARS)
            {
                ResumeCommunicationMonitoring(EarSide.RIGHT_EAR);
                ResumeCommunicationMonitoring(EarSide.LEFT_EAR);

                return;
            }

            CyveZo.Fuse.DeviceAccessLayer.IRatatoskProduct instrument = GetInstrumentObject(side);
            if (instrument != null)
            {
                instrument.ResumeCommunicationMonitoring();
            }
        }

        /// <summary>
        /// Sets each connected fitting dongle's LED to fast green blink when its side is in the
        /// requested side, and turns it off otherwise.
        /// </summary>
        private void FittingDongleSetFastBlinkLedSide(EarSide side)
        {
            // Update the RIC right dongle led
            var dongleSides = _Session.GetConnectedSide();
            // Only sides that have a connected dongle are updated; a side with no connected dongle
            // keeps its LED state.
            if (dongleSides.ContainsSide(EarSide.RIGHT_EAR))
            {
                // Example: with dongles on both sides and side LEFT_EAR, the right LED is switched
                // off and the left one blinks.
                if (side.ContainsSide(EarSide.RIGHT_EAR))
                {
                    this.DeviceManager.FittingDongleSetLedStatus(EarSide.RIGHT_EAR, FittingDongleStatus.GreenFastBlink);
                }
                else
                {
                    this.DeviceManager.FittingDongleSetLedStatus(EarSide.RIGHT_EAR, FittingDongleStatus.LedOff);
                }
            }

            // Update the RIC left dongle led
            if (dongleSides.ContainsSide(EarSide.LEFT_EAR))
            {
                if (side.ContainsSide(EarSide.LEFT_EAR))
                {
                    this.DeviceManager.FittingDongleSetLedStatus(EarSide.LEFT_EAR, FittingDongleStatus.GreenFastBlink);
                }
                else
                {
                    this.DeviceManager.FittingDongleSetLedStatus(EarSide.LEFT_EAR, FittingDongleStatus.LedOff);
                }
            }
        }

        /// <summary>
        /// Reset communciation devices
        /// </summary>
        public void ResetCommunicationDevices()
        {
            // Clears the device manager's cache of discovered nodes; with no device manager it
            // does nothing.
            if (_DeviceManager != null)
            {
                _DeviceManager.ClearDiscoveredNodeCache();
            }
        }

        /// <summary>
        /// Get identification field 
        /// </summary>
        /// <param name="side"></param>
        /// <param name="info"></param>
        /// <returns></returns>
        public Object GetIdentificationField(CyveZo.Fuse.Common.EarSide side, CyveZo.Fuse.Common.IdentificationInfo info)
        {
            // Returns null when the side has no instrument, so callers cannot tell that apart from
            // a field whose value is null.
            CyveZo.Fuse.DeviceAccessLayer.IRatatoskProduct instrument = GetInstrumentObject(side);
            Object value = null;
            if (instrument != null)
            {
                value = instrument.GetIdentificationField(info);
            }
            return value;
        }

        /// <summary>
        /// Check if instrument is connected on the corresponding side
        /// </summary>
        /// <param name="side"></param>
        /// <returns></returns>
        private Boolean IsInstrumentConnected(CyveZo.Fuse.Common.EarSide side)
        {
            // False when there is no instrument as well as when the instrument reports that it is
            // not connected.
            CyveZo.Fuse.DeviceAccessLayer.IRatatoskProduct instrument = GetInstrumentObject(side);

            return instrument != null && instrument.IsConnected;
        }

        /// <summary>
        /// Set the DoNotBoot flag in the connected instrument
        /// </summary>
        /// <param name="side"></param>
        /// <returns></returns>
        public void SetDoNotBootFlagInInstrument(CyveZo.Fuse.Common.EarSide side, CyveZo.Fuse.Common.FuseDoNotBootFlag donotBootFlag)
        {
            // The flag is only written to a connected instrument; otherwise the call is ignored.
            CyveZo.Fuse.DeviceAccessLayer.IRatatoskProduct instrument = GetInstrumentObject(side);
            if (instrument != null && instrument.IsConnected == true)
            {
                instrument.SetDoNotBootFlag(donotBootFlag);
            }
        }

        /// <summary>
        /// Method that resets the DoNotBootFlag to None. 
        /// </summary>
        /// <param name="side"></param>
        /// <param name="doNotBootFlag"></param>
        public void ResetDoNotBootFlagInInstrument(CyveZo.Fuse.Common.EarSide side, CyveZo.Fuse.Common.FuseDoNotBootFlag doNotBootFlag)
        {
            // Like SetDoNotBootFlagInInstrument, only a connected instrument is changed, and the
            // given flag is passed to ResetDoNotBootFlag.
            CyveZo.Fuse.DeviceAccessLayer.IRatatoskProduct instrument = GetInstrumentObject(side);
            if (instrument != null && instrument.IsConnected == true)
            {
                instrument.ResetDoNotBootFlag(doNotBootFlag);
            }
        }

        /// <summary>
        /// Set raw DFS data on device.
        /// Parse the DFS Raw data and set it on the device.
        /// </summary>
        /// <param name="side"></param>
        /// <param name="rawdata"></param>
        /// <returns></returns>
        public void SetRawDFSDataOnInstrument(CyveZo.Fuse.Common.EarSide side, String rawdata)
        {
            CyveZo.Fuse.DeviceAccessLayer.IRatatoskProduct instrument = GetInstrumentObject(side);
            if (instrument != null)
            {
                // The instrument's connection state is passed along with the raw data, so
                // SetDFSData receives whether the device is connected.
                instrument.SetDFSData(rawdata, instrument.IsConnected);
                // LoadMSGCurve runs after the new data is set on the instrument, and only when the
                // side has an instrument.
                LoadMSGCurve(side);
            }
        }

        /// <summary>
        /// Gets the band split cut off frequencies stored in the instrument
        /// </summary>
        /// <param name="side"></param>
        /// <returns></returns>
        public Dictionary<string, int> GetBandSplitCutOffFrequencies(EarSide side)
        {
            // Null is returned when the side has no instrument, rather than an empty dictionary.
            Dictionary<string, int> cutOffFrequencies = null;

            CyveZo.Fuse.DeviceAccessLayer.IRatatoskProduct instrument = GetInstrumentObject(side);
            if (instrument != null)
            {
                cutOffFrequencies = instrument.GetBandSplitCutOffFrequencies();
            }

            return cutOffFrequencies;
        }

        #endregion

        #region Operations
        /// <summary>
        /// Update the current active program index in framework controller. This index will be the index value of program that is 
        /// running in the instrument. Done so as to avoid control of the running program while synchronizing.
        /// ex: If new program gets activated due to change in selector knob, and the new program has the binding set with "use as running program"
        /// then the current index needs to be updated once the selector knob has changed.
        /// </summary>
        /// <param name="side"></param>
        /// <param name="programIndex"></param>
        public void SetCurrentRunningProgram(CyveZo.Fuse.Common.EarSide side, int programIndex)
        {
            // Only single sides are recorded; BOTH_EARS and NO_EARS leave both running indexes
            // unchanged.
            switch (side)
            {
                case EarSide.LEFT_EAR:
                    {
                        _CurrentProgramIndexLeft = programIndex;
                        break;
                    }
                case EarSide.RIGHT_EAR:
                    {
                        _CurrentProgramIndexRight = programIndex;
                        break;
                    }
                default: break;
            }
        }

        /// <summary>
        /// Marks the programs on the Product when a Preset mode program is created or 
        /// when preset mode of operation is chosen for a device
        /// </summary>
        /// <param name="side"></param>
        /// <param name="presetMode"></param>
        public void MarkProgramsPresetMode(CyveZo.Fuse.Common.EarSide side, CyveZo.Fuse.Common.ProgramPresetMode presetMode)
        {
            // Programs are only marked when the side has a real instrument.
            if (GetInstrumentObject(side) != null)
            {
                var programs = side == Common.EarSide.RIGHT_EAR ? RightPrograms : LeftPrograms;

                if ((programs != null) && (programs.Count > 0))
                {
                    // A sorted copy of the keys is walked, so programs are marked in ascending
                    // index order.
                    var keys = programs.Keys.ToList();
                    keys.Sort();

                    foreach (var programIndex in keys)
                    {
                        // Only indexes below 8 are marked; higher indexes are left as they are.
                        if (programIndex < 8)
                        {
                            IRatatoskProgram prog = programs[programIndex];
                            if (prog != null)
                            {
                                // Offline mode marks every eligible program Offline; any other
                                // mode marks them Normal.
                                if (presetMode == ProgramPresetMode.Offline)
                                {
                                    prog.MarkPresetType(ProgramPresetMode.Offline);
                                }
                                else
                                {
                                    if (programIndex > 4)
                                    {
                                        prog.MarkPresetType(ProgramPresetMode.Normal);
                                    }
                                    else
                                    {
                                        prog.MarkPresetType(ProgramPresetMode.Normal);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Writes the instrument to a file only when the side has an instrument and both paths are
        /// non-empty.
        /// </summary>
        public bool CreateFDIDeviceImage(EarSide side, string FileName, string CDIPath)
        {
            IRatatoskProduct instrument = GetInstrumentObject(side);
            // The && chain short-circuits, so WriteToFile is never called with a missing
            // instrument or an empty argument; it receives string.Empty as its third argument.
            return instrument != null && !string.IsNullOrEmpty(FileName) && !string.IsNullOrEmpty(CDIPath) && instrument.WriteToFile(FileName, CDIPath, string.Empty);
        }

        /// <summary>
        /// This methods disables the controls on activeProduct if valueToSet is true else enables it.
        /// If isBinaurlFeatureOnly is true then only the control which has Binaural Flag set is enabled/disabled.
        /// </summary>
        /// <param name="activeProduct"></param>
        /// <param name="valueToSet"></param>
        /// <param name="isBinaurlFeatureOnly"></param>
        private void SetActiveProductStateForSessionMisMatch(ActiveProduct activeProduct, Boolean valueToSet, Boolean isBinaurlFeatureOnly = false)
        {
            // Each UIEnabled is set to valueToSet, so false disables the controls and true enables
            // them again.
            if (activeProduct != null)
            {
                //Disable/Enable all the controls of activeProduct->AllSlots
                foreach (var instrumentProgramSlot in activeProduct.AllSlots)
                {
                    // Slots that are not enabled on the instrument, or that lack a program or its
                    // environment, are skipped.
                    if (instrumentProgramSlot != null && instrumentProgramSlot.IsHIEnabled && instrumentProgramSlot.Program != null && instrumentProgramSlot.Program.Environment != null)
                    {
                        foreach (var input in instrumentProgramSlot.Program.Environment.Features.Values)
                        {
                            // When isBinaurlFeatureOnly is false every feature changes; when it is
                            // true only features with NeedsBinaural set are changed.
                            if (!isBinaurlFeatureOnly || input.NeedsBinaural)
                            {
                                input.UIEnabled = valueToSet;
                            }

                        }
                    }
                }

                //Disable/Enable all the controls of activeProduct->HIFeatures
                foreach (var hiFeature in activeProduct.HIFeatures.Values)
                {
                    // Same filter as for the program features, applied to the product-level HI
                    // features.
                    if (!isBinaurlFeatureOnly || isBinaurlFeatureOnly && hiFeature.NeedsBinaural)
                    {
                        hiFeature.UIEnabled = valueToSet;
                    }
                }
            }
        }

        /// <summary>
        /// Handles a binaural session where the connected instrument's serial number does not match
        /// the session, greying out controls for the affected side and updating the connection
        /// states.
        /// </summary>
        public void SetActiveProductsStateForSessionMisMatch(EarSide side)
        {
            // A monaural session has no cross-side controls to adjust, so it is left unchanged.
            if (!_Session.IsBinaural)
            {
                return;
            }

            ActiveProduct activeProductLeft = _Session.GetActiveProduct(EarSide.LEFT_EAR);
            ActiveProduct activeProductRight = _Session.GetActiveProduct(EarSide.RIGHT_EAR);
            // All four objects, both active products and both instruments, must exist; otherwise
            // nothing is changed, including the bass evaluation and device association.
            if (activeProductLeft != null && activeProductRight != null)
            {
                IRatatoskProduct instrumentLeft = GetInstrumentObject(EarSide.LEFT_EAR);
                IRatatoskProduct instrumentRight = GetInstrumentObject(EarSide.RIGHT_EAR);
                if (instrumentLeft != null && instrumentRight != null)
                {
                    //Connection Status of the device is Left
                    if (side == EarSide.LEFT_EAR)
                    {
                        /* Disable all the controls and all HI features of the Left instrument.
                         * Disable the Binaural controls on Right.
                         * Set ConnectionStatus on Right instrument as Connected
                         * Set ConnectionStatus on Left instrument as Serial number mismatch
                         */
                        SetActiveProductStateForSessionMisMatch(activeProductLeft, false);
                        SetActiveProductStateForSessionMisMatch(activeProductRight, false, true);

                        activeProductLeft.SetConnectionStatus(ActiveProductState.Disconnected);
                        activeProductRight.SetConnectionStatus(ActiveProductState.Connected);
                    }
                    else if (side == EarSide.RIGHT_EAR)
                    {
                        /* Disable all the controls and all HI features of the Right instrument.
                         * Disable the Binaural controls on Left.
                         * Set ConnectionStatus on Left instrument as Connected
                         * Set ConnectionStatus on Right instrument as Serial number mismatch
                         */
                        SetActiveProductStateForSessionMisMatch(activeProductLeft, false, true);
                        SetActiveProductStateForSessionMisMatch(activeProductRight, false);

                        activeProductLeft.SetConnectionStatus(ActiveProductState.Connected);
                        activeProductRight.SetConnectionStatus(ActiveProductState.Disconnected);
                    }
                    else if (side == EarSide.BOTH_EARS)
                    {
                        // The Disconnected state is read before both sides are set to Disconnected
                        // below, so which side gets full restoration depends on the state from the
                        // earlier mismatch call.
                        if (activeProductLeft.State == ActiveProductState.Disconnected)
                        {
                            /* Enable Binaural Controls on Right HI only
                                  Restore the states of Left HI*/
                            SetActiveProductStateForSessionMisMatch(activeProductLeft, true);
                            SetActiveProductStateForSessionMisMatch(activeProductRight, true, true);
                        }
                        else if (activeProductRight.State == ActiveProductState.Disconnected)
                        {
                            /* Enable Binaural Controls on Left HI only
                                  Restore the states of Right HI*/
                            SetActiveProductStateForSessionMisMatch(activeProductLeft, true, true);
                            SetActiveProductStateForSessionMisMatch(activeProductRight, true);
                        }
                        else
                        {
                            /* Enable Binaural Controls on both Left and Right.
                               Restore the states of both Left and Right HI*/
                            SetActiveProductStateForSessionMisMatch(activeProductLeft, true);
                            SetActiveProductStateForSessionMisMatch(activeProductRight, true);
                        }
                        // After the controls are restored, both products are set to Disconnected.
                        activeProductLeft.SetConnectionStatus(ActiveProductState.Disconnected);
                        activeProductRight.SetConnectionStatus(ActiveProductState.Disconnected);
                    }

                    //Evaluate Bass Availability for mixed fitting sessions
                    _Session.BassController.EvaluateBassAvailability();

                    // Devices are associated only for a single-ear mismatch; BOTH_EARS skips this
                    // step.
                    if (side.IsMonaural())
                    {
                        this.DeviceManager.AssociateDevices(side);
                    }

                }
            }
        }


        /// <summary>
        /// Imports the audiogram stored for the detected device on each requested side into the
        /// session.
        /// </summary>
        public void ChooseDeviceAudiogram(EarSide side)
        {
            // NO_EARS has nothing to import.
            if (side == EarSide.NO_EARS)
            {
                return;
            }

            // BOTH_EARS is handled as right then left, each through the single-side path.
            if (side == EarSide.BOTH_EARS)
            {
                ChooseDeviceAudiogram(EarSide.RIGHT_EAR);
                ChooseDeviceAudiogram(EarSide.LEFT_EAR);
                return;
            }
            // A side with no detected device adds nothing.
            DetectedDeviceInformation? detected = DeviceManager.GetDetectedDevice(side);
            if (detected.HasValue)
            {
                Audiogram audiogram = GetHIAudiogram(detected, side);
                if (audiogram != null)
                {
                    // The imported audiogram is flagged as not the host audiogram before it is
                    // added to the session under its side.
                    audiogram.UsingHostAudiogram = false;
                    _Session.Audiograms.Add(side, audiogram);
                }
            }
        }

        /// <summary>
        /// Fetches the audiogram for the detected device's serial number and side from InfoSpace,
        /// returning null when there is no detection or no modification date.
        /// </summary>
        private Audiogram GetHIAudiogram(DetectedDeviceInformation? detectedDeviceInfo, EarSide side)
        {
            Audiogram audiogram = null;
            if (detectedDeviceInfo.HasValue)
            {
                ActiveProduct activeProduct = _Session.GetActiveProduct(side);
                // A DateModified whose date is DateTime.MinValue means no lookup is made; for
                // example, a device with a default modification date yields null.
                if (detectedDeviceInfo.Value.DateModified.Date != DateTime.MinValue)
                {
                    audiogram = CyveZo.Fuse.DeviceAccessLayer.InfoSpaceService.InfoSpace.GetAudiogram(detectedDeviceInfo.Value.SerialNumber, side);
                }
            }

            return audiogram;
        }
        #endregion
        #endregion
    }
}
