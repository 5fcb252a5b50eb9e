/*
 * Keeps at most one InSituProgram per ear and forwards tone and talk-over commands to the program
 * for the requested side. CreateInSituPrograms builds programs for the connected sides and
 * subscribes to their completion events. Those events are re-raised as ToneCompleted and
 * TalkOverCompleted, tagged with the ear. ClearInsituPrograms, Reset and Dispose detach the
 * handlers and dispose the programs. CreateInSituPrograms must run before StartTone or
 * StartTalkOver for that side.
 */
using System;
using CyveZo.Fuse2.DeviceAccessLayer.Common;
using CyveZo.Fuse2.DeviceAccessLayer.Interfaces;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;

namespace CyveZo.Fuse2.FittingFrameWorkAPI
{
    // This is where we include any In-Situ handlers that are extensibliity-specific

    internal class FittingAPIInSituProgramHandler : FittingAPIBase, IFittingAPIInSituProgramHandler
    {

        #region Members
        private InSituProgram _InSituProgramLeft = null;
        private InSituProgram _InSituProgramRight = null;
        /// <summary>
        /// Resolved on each access from the framework's connection, through an as cast.
        /// </summary>
        private FittingAPIConnectionHandler ConnectionHandler => FittingFramework?.Connection as FittingAPIConnectionHandler;
        private IDeviceSession DeviceSession { get; set; }
        private IDevicePrograms DevicePrograms { get; set; }
        public event EventHandler<EarSide> TalkOverCompleted;
        public event EventHandler<EarSide> ToneCompleted;

        #endregion

        #region Constructor

        internal FittingAPIInSituProgramHandler(FittingFrameWorkAPI fittingFrameworkAPI) : base(fittingFrameworkAPI)
        {
            DeviceSession = DeviceManager.Get<IDeviceSession>();
            DevicePrograms = DeviceManager.Get<IDevicePrograms>();
        }

        #endregion

        #region Methods

        public void CreateInSituPrograms(bool isExtendedBandWidth)
        {
            var connectedSide = ConnectionHandler.ConnectedSide;
            // An existing program is kept as it is, so a changed isExtendedBandWidth takes effect
            // only after ClearInsituPrograms.
            if (connectedSide.ContainsSide(EarSide.Left) && _InSituProgramLeft == null)
            {
                _InSituProgramLeft = new InSituProgram(DevicePrograms, EarSide.Left, isExtendedBandWidth);
                _InSituProgramLeft.TalkOverCompleted += LeftProg_TalkOverCompleted;
                _InSituProgramLeft.ToneCompleted += LeftProg_ToneCompleted;
            }

            if (connectedSide.ContainsSide(EarSide.Right) && _InSituProgramRight == null)
            {
                _InSituProgramRight = new InSituProgram(DevicePrograms, EarSide.Right, isExtendedBandWidth);
                _InSituProgramRight.TalkOverCompleted += RightProg_TalkOverCompleted;
                _InSituProgramRight.ToneCompleted += RightProg_ToneCompleted;
            }
        }

        public override System.Threading.Tasks.Task Reset()
        {
            // Programs are disposed before the base reset runs.
            ClearInsituPrograms();
            return base.Reset();
        }

        public void ClearInsituPrograms()
        {
            if (_InSituProgramLeft != null)
            {
                // Handlers are removed before Dispose so a disposed program can no longer raise
                // events through this handler, and the field is nulled so CreateInSituPrograms can
                // build a new one.
                _InSituProgramLeft.TalkOverCompleted -= LeftProg_TalkOverCompleted;
                _InSituProgramLeft.ToneCompleted -= LeftProg_ToneCompleted;
                _InSituProgramLeft.Dispose();
                _InSituProgramLeft = null;
            }

            if (_InSituProgramRight != null)
            {
                _InSituProgramRight.TalkOverCompleted -= RightProg_TalkOverCompleted;
                _InSituProgramRight.ToneCompleted -= RightProg_ToneCompleted;
                _InSituProgramRight.Dispose();
                _InSituProgramRight = null;
            }
        }

        public System.Threading.Tasks.Task<bool> StartInsituProgramsAsync(EarSide side = EarSide.Both)
        {
            var connectedSide = ConnectionHandler.ConnectedSide;
            // Starts the InSituAudiometry program type on the sides connected right now; the bool
            // result comes straight from DevicePrograms.
            return DevicePrograms.StartProgramsAsync(connectedSide, ProgramWrapperType.InSituAudiometry);
            
        }

        // Top level functions to return the min and max amplitude centered curves -- the curves are calculated if needed

        public DomainCurve GetToneAmplitudeCurve(EarSide side, CurveType type)
        {
            // Returns null for a binaural or empty side, for a side with no program, and for curve
            // types other than the two tone-amplitude types.
            var inSituProgram = GetInSituProgram(side);
            if (inSituProgram != null)
            {
                switch (type)
                {
                    case CurveType.MinimumToneAmplitude: return inSituProgram.MinToneAmplitudeCurve;
                    case CurveType.MaximumToneAmplitude: return inSituProgram.MaxToneAmplitudeCurve;
                }
            }
            return null;
        }

        public System.Threading.Tasks.Task StartTalkOver(EarSide side, double micGain)
        {
            InSituProgram inSituProgram = GetInSituProgram(side);
           // Needs a program for a monaural side; otherwise inSituProgram is null and the call
           // throws NullReferenceException.
           return inSituProgram.StartTalkOver(micGain);
        }

        public System.Threading.Tasks.Task StopTalkOver(EarSide side)
        {
            InSituProgram inSituProgram = GetInSituProgram(side);
            // When there is no program the result is a null Task, not a completed one, so callers
            // must check before awaiting.
            return inSituProgram?.StopTalkOver();
        }


        public System.Threading.Tasks.Task StartTone(EarSide side, InSituToneMode currentToneType, short frequency, double decibels, int manualToneLength)
        {
            InSituProgram inSituProgram = GetInSituProgram(side);
            // Same precondition as StartTalkOver: the program for the side must already exist.
            return inSituProgram.StartTone(currentToneType, frequency, decibels, manualToneLength);
        }

        public System.Threading.Tasks.Task StopTone(EarSide side)
        {
            InSituProgram inSituProgram = GetInSituProgram(side);
            return inSituProgram?.StopTone();
        }


        #endregion
        #region Events
        /// <summary>
        /// Each program's events are relayed with a fixed side, chosen by which program the handler
        /// was attached to.
        /// </summary>
        private void LeftProg_ToneCompleted(object sender, EventArgs e)
        {
            RaiseToneCompletedEvent(EarSide.Left);
        }
        private void LeftProg_TalkOverCompleted(object sender, EventArgs e)
        {
            RaiseTalkOverCompletedEvent(EarSide.Left);
        }

        private void RightProg_ToneCompleted(object sender, EventArgs e)
        {
            RaiseToneCompletedEvent(EarSide.Right);
        }
        private void RightProg_TalkOverCompleted(object sender, EventArgs e)
        {
            RaiseTalkOverCompletedEvent(EarSide.Right);
        }


        private void RaiseToneCompletedEvent(EarSide side)
        {
            ToneCompleted?.Invoke(this, side);
        }
        private void RaiseTalkOverCompletedEvent(EarSide side)
        {
            TalkOverCompleted?.Invoke(this, side);
        }
        #endregion

        private InSituProgram GetInSituProgram(EarSide side)
        {
            // Any monaural side other than Right maps to the left program.
            if (!side.IsMonaural())
                return null;

            if (side != EarSide.Right)
                return _InSituProgramLeft;

            return _InSituProgramRight;
        }

        #region IDisposable Members
        public override void Dispose()
        {
            // Programs are cleared before the base class is disposed.
            ClearInsituPrograms();
            base.Dispose();
        }
        #endregion
    }
}
