/*
 * Declares a callback that receives the ear side whose connection was lost.
 */
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;

public delegate void ConnectionLostHandler(EarSide side);
