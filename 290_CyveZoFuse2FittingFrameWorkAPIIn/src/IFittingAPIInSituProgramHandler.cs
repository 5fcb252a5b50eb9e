using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using System;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces
{
    /// <summary>
    /// Interface API that handles in situ programs for fitting.
    /// </summary>
    public interface IFittingAPIInSituProgramHandler
    {
        /// <summary>
        /// Event signaling that psychoacoustic is done playing the tone.
        /// </summary>
        event EventHandler<EarSide> ToneCompleted;

        /// <summary>
        /// Event to signal that talkover is done.
        /// </summary>
        event EventHandler<EarSide> TalkOverCompleted;

        /// <summary>
        /// Initializes the fitting programs.
        /// </summary>
        /// <param name="side">The side.</param>
        Task<bool> StartInsituProgramsAsync(EarSide side = EarSide.Both);

        /// <summary>
        /// Creates instances of InSituPrograms with default Values or
        /// reload from previous object state
        /// </summary>
        void CreateInSituPrograms(bool isExtendedBandWidth);

        /// <summary>
        /// Clears all in situ programs
        /// </summary>
        void ClearInsituPrograms();

        /// <summary>
        /// Gets the tone amplitude curve.
        /// </summary>
        /// <param name="side">The side.</param>
        /// <param name="type">The type.</param>
        DomainCurve GetToneAmplitudeCurve(EarSide side, CurveType type);

        /// <summary>
        /// Starts the talk over for given side.
        /// </summary>
        /// <param name="side">The side.</param>
        /// <param name="micGain">The mic gain.</param>
        Task StartTalkOver(EarSide side, double micGain);

        /// <summary>
        /// Stops the talk over for a given side.
        /// </summary>
        /// <param name="side">The side.</param>
        Task StopTalkOver(EarSide side);

        /// <summary>
        /// Starts the tone.
        /// </summary>
        /// <param name="side">The side.</param>
        /// <param name="currentToneType">Type of the current tone.</param>
        /// <param name="frequency">The frequency.</param>
        /// <param name="decibels">The decibels.</param>
        /// <param name="manualToneLength">Length of the manual tone.</param>
        Task StartTone(EarSide side, InSituToneMode currentToneType, short frequency, double decibels, int manualToneLength);

        /// <summary>
        /// Stops the tone for given side.
        /// </summary>
        /// <param name="side">The side.</param>
        Task StopTone(EarSide side);
    }
}
