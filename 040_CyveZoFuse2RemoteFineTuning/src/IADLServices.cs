/*
 * Declares a disposable service that requests ADL data for a count, optional right and left
 * session tokens, an optional patient ID and an algorithm package, and raises ADLChanged.
 */
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.BleIdentifier;
using System;
using System.Threading.Tasks;
namespace CyveZo.Fuse2.RemoteFineTuning;

/// <summary>
/// ADL services interface.
/// </summary>
public interface IADLServices : IDisposable
{
    event EventHandler<ADLEventArgs>? ADLChanged;

    Task GetADL(int count, FittingSessionToken? fittingSessionTokenRight, FittingSessionToken? fittingSessionTokenLeft, string? patientID, AlgoPackage algoPackage);
}
