/*
 * Exposes what is already known about an existing fitting session, per ear, mostly as read-only
 * values.
 */
using DRANOZA.Fitting.Preferences;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.FittingRules.Interfaces;

namespace CyveZo.Fuse2.FittingAPI.Interfaces;

public interface IExistingSessionInformation
{
    EarSide Side { get; }
    IProduct Product { get; }
    IDeviceInformation DeviceInformation { get; }
    RulePrefValue TargetRule { get; }
    StimulusTypes StimulusType { get; }
    FittingTypes FittingType { get; }
    CrosBiCrosModes CrosBiCrosMode { get; }
    /// <summary>
    /// This is the only settable member, so implementations must let the flex flag change after the
    /// object is created.
    /// </summary>
    bool IsFlexDevice { get; set; }
}
