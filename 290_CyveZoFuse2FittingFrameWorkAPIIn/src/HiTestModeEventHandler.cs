/*
 * Sets the handler signature that receives a HiTestModeEventArgs with an ear side and a status
 * message.
 */
namespace CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;

public delegate void HiTestModeEventHandler(object sender, HiTestModeEventArgs eventArgs);
