/*
 * Contract for DFS work per ear side: calibration returns an IProgramWrapper whose progress can be
 * queried through GetDFSInitializationProgressAsync, beside reading raw and log data, setting,
 * clearing or aborting DFS and checking for it.
 */
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.DeviceAccessLayer.Interfaces;
public interface IDeviceDfs : IDeviceHandler
{
	Task<IProgramWrapper> CalibrateDFSAsync( EarSide side,
		double length,
		double intensity,
		string type,
		bool autoLevelEnabled,
		bool logIsEnabled,
		string logFileName );
	Task<string> GetRawDFSDataAsync( EarSide side );

	Task<string> GetDFSLogDataAsync( EarSide side );

	Task<string> GetDFSLogFileNameAsync( EarSide side );
	Task ClearDFSAsync( EarSide side );
	Task AbortDFSAsync( EarSide side );
	Task UpdateTelDFSDataAsync( EarSide side );
	DomainCurve GetMaximumAllowedCalibrationCurve( EarSide side );
	Task<object> GetDFSInitializationProgressAsync( IProgramWrapper dfsProgram );
	/// <summary>
	/// Takes raw data as a string, the same type GetRawDFSDataAsync returns.
	/// </summary>
	Task SetDFSDataAsync( EarSide side, string rawData );
	Task<bool> DoesHIHaveDFS( EarSide side );
}
