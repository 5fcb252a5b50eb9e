using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;

/// <summary>
/// Receiver Status changed event handler
/// </summary>
public delegate void ReceiverStatusChangedHandler(EarSide side);
