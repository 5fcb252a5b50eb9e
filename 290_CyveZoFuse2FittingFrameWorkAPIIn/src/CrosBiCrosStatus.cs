/*
 * Lists the outcome codes of a CROS/BiCROS request: one OK value and four failure cases.
 */
namespace CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;

public enum CrosBiCrosStatus
{
    CrosBiCrosOk,
    CrosBiCrosUnknownError,
    CrosBiCrosSessionNotBinauralError,
    CrosBiCrosE2ENotAvailableError,
    CrosBiCrosTxNotSupported
}
