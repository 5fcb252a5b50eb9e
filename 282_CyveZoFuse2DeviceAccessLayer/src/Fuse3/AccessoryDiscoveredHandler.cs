using CyveZo.Fuse3.Shared.Common;

namespace CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;

/// <summary>
/// Raised when accessory discovery ends: result tells whether an accessory was found, and
/// accessory is the one found (null when none).
/// </summary>
public delegate void AccessoryDiscoveredHandler(bool result, FuseAccessory accessory);
