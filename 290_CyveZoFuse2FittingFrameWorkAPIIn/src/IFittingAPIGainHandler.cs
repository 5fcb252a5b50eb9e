using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.XPlatform.Curves;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.FittingRules.Interfaces;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces
{
    /// <summary>
    /// API interface that handles the gain operations for the session
    /// </summary>
    public interface IFittingAPIGainHandler
    {
        /// <summary>
        /// Sets the current program gain.
        /// </summary>
        /// <param name="side">The side.</param>
        /// <param name="newGains">The NEW gains.</param>
        /// <param name="eCurves">The e curves.</param>
        Task SetCurrentProgramGain(EarSide side, CurveCollection newGains, SatisfyCurves eCurves = SatisfyCurves.EndNone);

        /// <summary>
        /// Sets the gains.
        /// </summary>
        /// <param name="side">The side.</param>
        /// <param name="newGains">The new gains.</param>
        /// <param name="programIndex">Index of the program.</param>
        /// <param name="eCurves">The curveType.</param>
        /// <param name="shouldSynchronize">if set to <c>true</c> [should synchronize].</param>
        Task SetGains(EarSide side, CurveCollection newGains, int programIndex, SatisfyCurves eCurves = SatisfyCurves.EndNone, bool shouldSynchronize = true);

        /// <summary>
        /// Sets the current MPO.
        /// </summary>
        /// <param name="side">The side.</param>
        /// <param name="newMPO">The new MPO.</param>
        Task SetCurrentProgramMPO(EarSide side, DomainCurve newMPO);

        /// <summary>
        /// Synchronous counterpart of SetCurrentProgramMPO that addresses a program by its index
        /// instead of using the current program.
        /// </summary>
        void SetMPOForProgramIndex(EarSide side, int programIndex, DomainCurve newMPO);

        /// <summary>
        /// Returns the desired curwe collection from the current fitting status.
        /// </summary>
        /// <param name="side">The side.</param>
        /// <param name="eCurves">The curve type.</param>
        /// <returns>A curve collection with the requested curves.</returns>
        CurveCollection GetCurrentProgramResponses(EarSide side, SatisfyCurves eCurves = SatisfyCurves.EndNone);

        /// <summary>
        /// Applies gain as a percentage of target; side defaults to Both, and the bool result
        /// reports whether it was applied.
        /// </summary>
        Task<bool> ApplyPercentageGain(TargetPercentage percentage, EarSide side = EarSide.Both);

        /// <summary>
        /// Moves an active product from the current percentage to the requested one, so the current
        /// value must match the product's real state.
        /// </summary>
        Task ApplyPercentageGainAsync(IActiveProduct ap, TargetPercentage percentageCurrent, TargetPercentage percentageRequested);

        /// <summary>
        /// Gets the current program compression mode.
        /// </summary>
        /// <param name="side">The side.</param>
        /// <returns>The Compression Mode</returns>
        CurveCompressionMode GetCurrentProgramCompressionMode(EarSide side);

        /// <summary>
        /// Gets the initial fit compression mode.
        /// </summary>
        /// <param name="side">The side.</param>
        /// <returns>The initial fit Compression Mode</returns>
        CurveCompressionMode GetInitialFitCompressionMode(EarSide side);

        /// <summary>
        /// Sets the current program compression mode.
        /// </summary>
        /// <param name="side">The side.</param>
        /// <param name="compressionMode">The compression mode.</param>
        Task SetCurrentProgramCompressionMode(EarSide side, CurveCompressionMode compressionMode, bool bInitialFit = false);

        /// <summary>
        /// Sets the program compression mode to a certain mode
        /// </summary>
        Task SetProgramCompressionMode(EarSide side, int programIndex, CurveCompressionMode compressionMode);

        /// <summary>
        /// Sets all programs to include the same compression mode.
        /// </summary>
        Task SetCompressionModeForAllPrograms(EarSide side, CurveCompressionMode compressionMode);

        /// <summary>
        /// Sets the median input level for all activities except bands quantity
        /// </summary>
        void SetMedianInputLevel(CurveCollection curves);
    }
}
