using CyveZo.Fuse2.Domain;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;

/// <summary>
/// Copies feature settings, gains and MPO between programs on one ear; program indexes are passed
/// as plain ints with no range implied by the signature.
/// </summary>
public interface IFittingAPIAutoRelateHandler
{
    /// <summary>
    /// Auto relates the overall, soft, moderate or loud for the given feature from source to destination programs.
    /// </summary>
    /// <param name="side">The ear side.</param>
    /// <param name="programIndex">Program to copy from</param>
    /// <param name="destinationPrograms">Program to copy to</param>
    /// <param name="featureId">Feature to copy from RHI to LHI</param>
    Task AutoRelateFeature(EarSide side, int programIndex, int[] destinationPrograms, string featureId);

    /// <summary>
    /// Checks if the overall, soft, moderate or loud for the given feature can be auto related from source to destination program.
    /// </summary>
    /// <param name="side">The ear side.</param>
    /// <param name="programIndex">Program to copy from</param>
    /// <param name="featureId">Feature to copy from RHI to LHI</param>
    /// <returns>Returns if the feature can be auto related for the given program and feature.</returns>
    bool CanAutoRelateFeature(EarSide side, int programIndex, string featureId);

    /// <summary>
    /// Auto relates the gain of the source program to all of the target programms.
    /// </summary>
    /// <param name="side">The ear side.</param>
    /// <param name="sourceProgramIndex">Program to copy from</param>
    /// <param name="targetProgramIndex">Program to copy to</param>
    Task AutoRelateProgramGains(EarSide side, int sourceProgramIndex, int targetProgramIndex);

    /// <summary>
    /// Gets the gain delta between Gains and SatisfyGains (if satisfyIsEnabled)
    /// </summary>
    /// <param name="side">The ear side.</param>
    /// <param name="programIndex">Program to copy from</param>
    /// <param name="calculateWithSatisfyGains">Calculates the gains with Satisfy Gains</param>
    /// <returns>The Gain Delta to be applied to all programs</returns>
    CurveCollection GetProgramGainsDelta(EarSide side, int programIndex, bool calculateWithSatisfyGains);

    /// <summary>
    /// Applies the Gain Delta to the Program
    /// </summary>
    /// <param name="targetProgram">The Target Program</param>
    /// <param name="sourceProgramGainsDelta">Gain Delta for the Program Gains</param>
    /// <param name="sourceSatisfyGainsDelta">Gain Delta for the Satisfy Gains</param>
    /// <param name="isSatisfyEnabled">Is Satisfy Enabled on source program</param>
    /// <param name="sourceCompressionModeValue">Compression Mode</param>
    Task ApplyGainChange(Program targetProgram, CurveCollection sourceProgramGainsDelta, CurveCollection sourceSatisfyGainsDelta, bool isSatisfyEnabled, CurveCompressionMode sourceCompressionModeValue);

    /// <summary>
    /// Auto relates the MPO from the source program to the target programs in the given ear side
    /// </summary>
    /// <param name="side">The ear side</param>
    /// <param name="sourceProgramIndex">The index of the source program to auto relate from</param>
    /// <param name="targetProgramIndex">The index of the target program to be auto related</param>
    void AutoRelateProgramMPO(EarSide side, int sourceProgramIndex, int targetProgramIndex);

    /// <summary>
    /// Auto relates the MPO curve from the source program to the target programs
    /// </summary>
    /// <param name="targetProgram">The target program</param>
    /// <param name="sourceMPO">The source program MPO curve</param>
    void AutoRelateProgramMPO(Program targetProgram, DomainCurve sourceMPO);
}
