/*
 * Declares per-ear speech-in-noise flags and the DNR calls that map a feature value change onto
 * the current program, turn DNR off there, or push DNR to the instruments.
 */
using System.Threading.Tasks;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;

public interface IFittingAPISpeechInNoiseConverterHandler
{
    bool IsLeftSpeechInNoiseEnabled{ get; set; }
    bool IsRightSpeechInNoiseEnabled{ get; set; }
    bool IsDNRSupportedOnSides();
    void LogDNRData(ActiveProduct activeProduct, string caller = "");

    /// <summary>
    /// Receives both the new and the old FeatureValue, so the mapping sees the whole transition.
    /// </summary>
    Task MapAndSetDNRModeOnCurrentProgram(EarSide side, FeatureValue newFeatureValue, FeatureValue oldFeatureValue);
    Task SynchronizeDNRToInstruments();

    Task SetDNRModeOffOnCurrentProgram(EarSide side);
}
