/*
 * Keeps one shared, lock-guarded registry of communication devices keyed by device id, each with
 * at most one channel per side, plus a reference count per channel. CreateChannel gets a device
 * through CreateDevice, which returns a cached device or builds one with the first matching
 * enumerator, opens it when it can auto-open and caches it. It then either returns the side's
 * cached channel with its count raised, or a new Channel that is not yet stored;
 * RegisterChannelToDevice is what stores a channel with count 1. RemoveChannelFromCache lowers the
 * count and drops the channel at zero, while RemoveCommunicationDeviceIdFromCache and ClearCache
 * tear down whole devices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using NLog;
using CyveZo.Ratatosk.Core;

namespace CyveZo.Ratatosk.Communication
{
    internal static class CommunicationDeviceCache
    {
        /// <summary>
        /// Device id to the device and its channels by side. RegisterChannelToDevice refuses a
        /// second channel for a side, so each side holds one shared channel.
        /// </summary>
        private static readonly Dictionary<CommunicationDeviceId, (CommunicationDevice Item1, Dictionary<Side, Channel> Item2)> Devices = new Dictionary<CommunicationDeviceId, (CommunicationDevice Item1, Dictionary<Side, Channel> Item2)>();
        /// <summary>
        /// A channel has an entry here only while it is registered to a side. The entry starts at 1
        /// in RegisterChannelToDevice, rises in CreateChannel, falls in RemoveChannelFromCache, and
        /// is deleted at zero or when its device is removed.
        /// </summary>
        private static readonly Dictionary<Channel, int> ChannelReferenceCount = new Dictionary<Channel, int>();

        /// <summary>
        /// Guards both dictionaries. Monitor locks are reentrant, so methods already holding it can
        /// call AddToCache or ReferenceCountFromChannel, which lock again.
        /// </summary>
        private static readonly object CacheLock = new Object();

        private static readonly Logger Logger = LogManager.GetLogger("Ratatosk.Communication.Cache");

        /// <summary>
        /// Closes every cached device and empties both maps. Unlike
        /// RemoveCommunicationDeviceIdFromCache, it neither disposes channels nor devices.
        /// </summary>
        internal static void ClearCache()
        {
            Logger.Debug("Clearing cache.");
            lock (CacheLock)
            {
                foreach (var device in Devices.Values)
                {
                    try
                    {
                        // Errors from Close are swallowed so one failing device does not stop the
                        // others from being closed.
                        device.Item1.Close();
                    }
                    catch { }
                }
                ChannelReferenceCount.Clear();
                Devices.Clear();
            }
        }

        /// <summary>
        /// A device whose id is already cached is ignored and the first entry is kept. A new entry
        /// starts with an empty side map.
        /// </summary>
        internal static void AddToCache(CommunicationDevice cd)
        {
            lock (CacheLock)
            {
                if (!Devices.ContainsKey(cd.CommunicationDeviceId))
                {
                    Devices.Add(cd.CommunicationDeviceId, (cd, new Dictionary<Side, Channel>()));
                    if (Logger.IsTraceEnabled)
                    {
                        Logger.Trace(string.Format("Adding CommunicationDevice={0} to cache", cd));
                    }
                }
            }
        }

        /// <summary>
        /// Unknown channels report 0, including channels whose entry was deleted when their count
        /// reached zero or their device was removed.
        /// </summary>
        internal static int ReferenceCountFromChannel(Channel channel)
        {
            lock (CacheLock)
            {
                if (!ChannelReferenceCount.ContainsKey(channel))
                {
                    return 0;
                }
                return ChannelReferenceCount[channel];
            }
        }

        /// <summary>
        /// Returns the device and whether this call created it. The lock is held across lookup,
        /// creation and Open, so concurrent callers for one id get the same device.
        /// </summary>
        internal static (CommunicationDevice, bool) CreateDevice(CommunicationDeviceId deviceId, IEnumerable<CommunicationDeviceEnumerator> enumerators)
        {
            lock (CacheLock)
            {
                // A disposed device still in the cache is not replaced; the call throws instead.
                if (GetDeviceFromCache(deviceId, out CommunicationDevice newDevice))
                {
                    if (newDevice.IsDisposed)
                    {
                        throw new CommunicationException(string.Format("Setting up channel for disposed device={0}", deviceId));
                    }

                    return (newDevice, false);
                }

                CommunicationDevice device = null;

                try
                {
                    // The first enumerator whose ids carry the same device name wins. This
                    // comparison is case-sensitive, while GetDeviceFromCache matches names
                    // ignoring case. Reading DeviceIds may run EnumerateDevices.
                    var enumerator = enumerators.FirstOrDefault(e => e.DeviceIds.Any(id => id.DeviceName == deviceId.DeviceName));
                    if (enumerator == null)
                    {
                        throw new InvalidOperationException("No suitable Communication device enumerator found for device " + deviceId.DeviceName);
                    }

                    // With no instance name the enumerator's first id is used, so the created
                    // device's id can differ from the requested one. Later requests without an
                    // instance name still find it through the name match in GetDeviceFromCache.
                    if (string.IsNullOrEmpty(deviceId.InstanceName))
                    {
                        device = enumerator.CreateDevice(enumerator.DeviceIds.First());
                    }
                    else
                    {
                        device = enumerator.CreateDevice(deviceId);
                    }

                    if (device == null)
                    {
                        throw new InvalidOperationException(string.Format("Failed to create device for {0}", deviceId));
                    }

                    // A device that cannot auto-open is cached unopened.
                    if (device.CanAutoOpen)
                    {
                        device.Open();
                    }

                    // Cached under the device's own id, not the requested id.
                    AddToCache(device);
                    return (device, true);
                }
                catch
                {
                    // Any failure after creation disposes the new device before the exception is
                    // passed on.
                    device?.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// Callers must hold CacheLock. An exact id match wins. Without an instance name, the
        /// device with the same name (ignoring case) and the lowest instance name in sort order is
        /// chosen; for cached instances "1" and "0", "0" is returned. An id with an instance name
        /// but no exact match finds nothing.
        /// </summary>
        private static bool GetDeviceFromCache(CommunicationDeviceId deviceId, out CommunicationDevice communicationDevice)
        {
            if (Devices.TryGetValue(deviceId, out var deviceEntry))
            {
                communicationDevice = deviceEntry.Item1;
                return true;
            }
            else if (string.IsNullOrEmpty(deviceId.InstanceName))
            {
                // we have a device id without instance name - get first that fits the device name
                var orderedList = Devices.Where(entry => entry.Key.DeviceName.Equals(deviceId.DeviceName, StringComparison.InvariantCultureIgnoreCase))
                                         .OrderBy(entry => entry.Key.InstanceName).ToList();
                if (orderedList.Any())
                {
                    communicationDevice = orderedList.First().Value.Item1;
                    return true;
                }
            }
            communicationDevice = null;
            return false;
        }

        /// <summary>
        /// Closes the device, disposes every channel on it and drops their counts whatever they
        /// are, then removes the entry. The device itself is not disposed. An unknown id is only
        /// logged.
        /// </summary>
        internal static void RemoveCommunicationDeviceIdFromCache(CommunicationDeviceId deviceId)
        {
            try
            {
                lock (CacheLock)
                {
                    if (Logger.IsTraceEnabled)
                    {
                        Logger.Trace(string.Format("Remove communication device id from cache, id={0}", deviceId));
                    }

                    if (!Devices.TryGetValue(deviceId, out var device))
                    {
                        Logger.Debug(string.Format("Unable to find registered entry for CommunicationDevice={0}. Unable to remove communication device from cache", deviceId));
                        return;
                    }

                    try
                    {
                        device.Item1.Close();
                    }
                    catch { }

                    var allChannels = device.Item2.Values.ToList();
                    foreach (var channel in allChannels)
                    {
                        if (Logger.IsDebugEnabled)
                        {
                            Logger.Debug(string.Format("Removing and disposing channel={0} as device={1} is being removed from cache", channel, deviceId));
                        }
                        if (Logger.IsTraceEnabled)
                        {
                            Logger.Trace(string.Format("Channel={0}, RefCount={1}", channel, ReferenceCountFromChannel(channel)));
                        }
                        // Disposal ignores the reference count: channels still held elsewhere are
                        // disposed too.
                        channel.Dispose();
                        // With the count entry gone, a later RemoveChannelFromCache on this
                        // channel returns true through the missing-device branch.
                        ChannelReferenceCount.Remove(channel);
                    }

                    if (Logger.IsInfoEnabled)
                    {
                        Logger.Info(string.Format("Remove deviceid={0} from Devices", deviceId));
                    }
                    
                    Devices.Remove(deviceId);
                }
            }
            finally
            {
                LogCurrentRefCountStatus();
            }
        }

        /// <summary>
        /// Stores a freshly built channel under its device's side with count 1. Channels of
        /// non-conformant devices are not tracked. The device must already be cached, and the side
        /// must be free.
        /// </summary>
        internal static void RegisterChannelToDevice(Channel channel)
        {
            try
            {
                if (channel == null) { throw new ArgumentNullException("channel"); }
                if (!channel.Device.IsConformant) { return; }

                lock (CacheLock)
                {
                    if (!Devices.ContainsKey(channel.Device.CommunicationDeviceId))
                    {
                        throw new CommunicationException(string.Format("Unable to find communication device in cache for channel={0}", channel));
                    }
                    
                    var channels = Devices[channel.Device.CommunicationDeviceId].Item2;
                    if (channels.ContainsKey(channel.Side))
                    {
                        throw new CommunicationException("Channel already registered to side. Conformant CommunicationDevice's should use cached Channel. Invalid Operation.");
                    }

                    channels.Add(channel.Side, channel);
                    ChannelReferenceCount[channel] = 1;

                    if (Logger.IsDebugEnabled)
                    {
                        Logger.Debug(string.Format("RegisterChannelToDevice ({0}) RefCount=1", channel));
                    }
                }
            }
            finally
            {
                LogCurrentRefCountStatus();
            }
        }

        /// <summary>
        /// Resolves or creates the device, checks that the side exists, ensures a reused device is
        /// open, then returns the shared channel for the side or a new one.
        /// </summary>
        internal static Channel CreateChannel(ChannelId channelId, IEnumerable<CommunicationDeviceEnumerator> enumerators)
        {
            try
            {
                if (Logger.IsInfoEnabled)
                {
                    Logger.Info(string.Format("CreateChannel, ChannelId={0}", channelId));
                }
                var (communicationDevice, isNewDevice) = CreateDevice(channelId.DeviceId, enumerators);

                // Requested side is not offered by the device.
                if (!communicationDevice.AvailableChannelSides.Contains(channelId.Side))
                {
                    // Only a device created by this call is removed from the cache again. A device
                    // that was already cached stays for its other users. The removed device is
                    // closed and disposed here.
                    if (isNewDevice)
                    {
                        // Removed by the device's own id, which may differ from channelId.DeviceId
                        // when no instance name was given.
                        lock (CacheLock)
                        {
                            Devices.Remove(communicationDevice.CommunicationDeviceId);
                        }
                        try
                        {
                            communicationDevice.Close();
                        }
                        catch { }
                        communicationDevice.Dispose();
                    }

                    throw new CommunicationTypeException(string.Format("No such side: {0}", channelId.Side));
                }

                // Make sure an already cached device is open
                if (!isNewDevice)
                {
                    // New devices were already opened in CreateDevice, so Open here runs only for
                    // reused devices, once on every reuse when auto-open is allowed.
                    if (communicationDevice.CanAutoOpen)
                    {
                        if (Logger.IsTraceEnabled)
                        {
                            Logger.Trace("Channel auto-calling Open() on device=" + channelId.DeviceId.Name);
                        }
                        communicationDevice.Open();
                    }
                }

                lock (CacheLock)
                {
                    // The lock was released after CreateDevice, so the entry is looked up again
                    // here.
                    var channels = Devices[communicationDevice.CommunicationDeviceId].Item2;
                    if (!channels.ContainsKey(channelId.Side))
                    {
                        // The new channel is neither stored nor counted here; its count starts
                        // only when RegisterChannelToDevice runs.
                        return new Channel(communicationDevice, channelId.Side);
                    }

                    var channel = channels[channelId.Side];
                    // Each reuse adds a reference. A channel registered at 1 and handed out twice
                    // more stands at 3 and needs three RemoveChannelFromCache calls before it
                    // leaves the cache.
                    ChannelReferenceCount[channel]++;

                    if (Logger.IsTraceEnabled)
                    {
                        Logger.Trace(string.Format("CreateChannel ({0}) RefCount={1}", channel, ChannelReferenceCount[channel]));
                    }
                    return channel;
                }
            }
            finally
            {
                LogCurrentRefCountStatus();
            }
        }

        /// <summary>
        /// Returns true when the channel is no longer cached after the call, false when references
        /// remain or it was already disposed. Inconsistent states throw after logging.
        /// </summary>
        internal static bool RemoveChannelFromCache(Channel channel)
        {
            if (channel == null) { throw new ArgumentNullException("channel"); }

            try
            {
                // Non-conformant devices were never tracked, so callers are told the channel is
                // gone.
                if (!channel.Device.IsConformant) { return true; } // Allow for calling fcns
                if (channel.Disposed) { return false; } // already removed from cache

                lock (CacheLock)
                {
                    if (!Devices.TryGetValue(channel.Device.CommunicationDeviceId, out var deviceInfo))
                    {
                        // Device and count both gone, as after
                        // RemoveCommunicationDeviceIdFromCache: nothing left to release.
                        if (!ChannelReferenceCount.ContainsKey(channel))
                        {
                            return true;
                        }

                        var message = string.Format("Unable to remove channel ({0}), as device has been removed", channel);
                        if (Logger.IsErrorEnabled) { Logger.Error(message); }
                        throw new CommunicationException(message); // This is an exception, as we shouldnt be using a device if removed from cache.
                    }

                    if (!deviceInfo.Item2.ContainsKey(channel.Side))
                    {
                        var message = string.Format("Unable to remove channel ({0}), as it no longer is related to device={1}", channel, channel.Device.CommunicationDeviceId);
                        if (Logger.IsErrorEnabled) { Logger.Error(message); }
                        throw new CommunicationException(message); // This is an exception, as we shouldnt be using a device if removed from cache.
                    }

                    var diffChannel = deviceInfo.Item2[channel.Side];
                    // A different instance on the same side means this channel is stale.
                    if (!ReferenceEquals(diffChannel, channel))
                    {
                        var message = string.Format("Unable to remove channel ({0}), as a new instance has taken its place", channel);
                        if (Logger.IsErrorEnabled) { Logger.Error(message); }
                        throw new CommunicationException(message); // This is an exception, as we shouldnt be using a device if removed from cache.
                    }

                    if (!ChannelReferenceCount.ContainsKey(channel))
                    {
                        var message = string.Format("Cache does not have Channel ({0}) registered. Unexpected behavior", channel);
                        if (Logger.IsErrorEnabled) { Logger.Error(message); }
                        throw new CommunicationException(message); // This is an exception, as we shouldnt be using a device if removed from cache.
                    }
                    if (ChannelReferenceCount[channel] == 0)
                    {
                        var message = string.Format("Cache has 0 ref count for channel ({0}). Unexpected behavior", channel);
                        if (Logger.IsErrorEnabled) { Logger.Error(message); }
                        throw new CommunicationException(message); // This is an exception, as we shouldnt be using a device if removed from cache.
                    }

                    // Count 2 drops to 1 and the call returns false; count 1 drops to 0 and the
                    // side and count are removed. The channel is not disposed here.
                    ChannelReferenceCount[channel]--;
                    if (Logger.IsTraceEnabled)
                    {
                        Logger.Trace(string.Format("Decrease RefCount on Channel={0}, RefCount={1}", channel, ChannelReferenceCount[channel]));
                    }

                    if (ChannelReferenceCount[channel] == 0)
                    {
                        deviceInfo.Item2.Remove(channel.Side);
                        ChannelReferenceCount.Remove(channel);
                        if (Logger.IsDebugEnabled)
                        {
                            Logger.Debug(string.Format("Channel ({0}) no longer used. Remove from cache.", channel));
                        }
                        return true;
                    }
                    return false;

                }
            }
            finally
            {
                LogCurrentRefCountStatus();
            }
        }

        /// <summary>
        /// Sets the protocol on every channel registered to the device; a device with no channels
        /// changes nothing, an uncached device throws.
        /// </summary>
        internal static void UpdateCurrentProtocol(CommunicationDevice device, Protocols protocol)
        {
            if (device == null) { throw new ArgumentNullException("device"); }

            lock (CacheLock)
            {
                var id = device.CommunicationDeviceId;
                if (!Devices.ContainsKey(id))
                {
                    throw new CommunicationTypeException("Device cache does not contain key: " + id.DumpToString());
                }
                var channels = Devices[id].Item2;
                if (channels == null) { return; } // Prevent nullref - but cant really happen.
                foreach (var side in channels.Keys)
                {
                    channels[side].CurrentProtocol = protocol;
                }
            }
        }

        /// <summary>
        /// Logs the counts only at trace level. CallerMemberName fills method with the calling
        /// method's name, such as "CreateChannel".
        /// </summary>
        private static void LogCurrentRefCountStatus([CallerMemberName] string method = "")
        {
            if (Logger.IsTraceEnabled)
            {
                Logger.Trace(method + ": ChannelReferenceCount=" + string.Join(",", ChannelReferenceCount.Select(pair => string.Format("[{0}, RefCount={1}]", pair.Key, pair.Value))));
            }
        }


    }
}
