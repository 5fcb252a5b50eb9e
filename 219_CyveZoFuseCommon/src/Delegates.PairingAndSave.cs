/*
 * Declares the delegate types shared by the fitting code: worker completion, a bool veto on an
 * item change, legacy environment id mapping, property-change and process notices, pairing and
 * per-side save progress, and bool decisions on reading data or recalculating.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace CyveZo.Fuse.Common
{
    public delegate void FuseWorkerCompletedEventHandler(object sender, FuseWorkerCompletedEventArgs e);

    public delegate bool ItemChanging<T>(T item);

    /// <summary>
    /// The two legacy mappers have the same string-in, string-out shape, so any method fits either
    /// one, but a delegate of one type does not convert to the other.
    /// </summary>
    public delegate string LegacyEnvironmentMapper(string id);

    public delegate string LegacyMigrateEnvironmentMapper(string id);

    public delegate void NotifyChangeHandler(PropertyChangedEventArgs args);

    public delegate void NotifyProcess(EventArgs<object> e);

    public delegate void PairingCompletedHandler(IEnumerable<FuseAccessory> DiscoveredAccessories, bool Cancelled);

    public delegate void PairingProgressHandler(double Progress);

    public delegate void SaveProgressHandler(EarSide Side, double Progress);

    public delegate bool ShouldReadHIData(EventArgs<object> e);

    public delegate bool ShouldRecalculateInsteadOfKeepingData(AGMismatchInfo agMismatchInfo);
}
