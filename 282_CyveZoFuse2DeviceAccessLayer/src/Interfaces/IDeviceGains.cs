/*
 * Contract for reading and writing gain and MPO curves per ear side and program index, plus
 * derived curves such as maximum stable gain, maximum gains, compressor gain and band-split
 * cut-off frequencies; several members take an IProgramWrapper in place of a side.
 */
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.DeviceAccessLayer.Interfaces;
public interface IDeviceGains : IDeviceHandler
{
	DomainCurve GetDeviceMPO( EarSide side );
	/// <summary>
	/// Returns a curve collection; the program wrapper is optional and defaults to null. eCurves
	/// defaults to EndNone.
	/// </summary>
	Task<CurveCollection> SetGains( EarSide side,
		CurveCollection gains,
		int programIndex,
		SatisfyCurves eCurves = SatisfyCurves.EndNone,
		IProgramWrapper deviceProgram = null );
	CurveCollection GetInstrumentGains( IProgramWrapper deviceProgram );

	CurveCollection GetResponses( EarSide side,
		int programIndex,
		SatisfyCurves eCurves = SatisfyCurves.EndNone );

	CurveCollection GetProgramSatisfyCurrentGains( EarSide side,
		int programIndex );

	/// <summary>
	/// Synchronous and returning nothing, unlike SetGains, which returns a
	/// Task&lt;CurveCollection&gt;.
	/// </summary>
	void SetProgramMPO( EarSide side,
		DomainCurve curveMPO,
		int programIndex );

	DomainCurve GetProgramMPO( EarSide side,
		int programIndex );

	Task<DomainCurve> GetMaximumStableGain( EarSide side,
		int programIndex );

	DomainCurve GetCorfigCorrectionCurve( EarSide side );

	/// <summary>
	/// eCurves defaults to SatisfyCurves.EndNone, as in SetGains and GetResponses.
	/// </summary>
	CurveCollection GetActualGains( IProgramWrapper programCommunication,
		CurveCollection newGains,
		SatisfyCurves eCurves = SatisfyCurves.EndNone );

	CurveCollection GetCompressorGain( IProgramWrapper programCommunication );

	CurveCollection GetMaximumGains( EarSide side );

	Dictionary<string, int> GetBandSplitCutOffFrequencies( EarSide side );
}
