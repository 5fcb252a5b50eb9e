using System.Threading;

namespace DRANOZA.Fitting.Core.Interfaces.Models;

/// <summary>
/// Configuration settings for device detection
/// </summary>

public record DeviceDetectionOptions(
    CancellationToken CancellationToken,
    List<ExpectedDevice> ExpectedDevices = null,
    bool ExactDetect = false,
    int Timeout = 0,
    int Retries = 0
    );
