/*
 * Keeps a process-wide map from a device-and-side key to that device's last boot state and the
 * local time the state was recorded. Keys are the device name, '@', then the side's enum name, so
 * the ChannelId and CommunicationDeviceId overloads reach the same entry. Every read, write and
 * removal runs under one lock. A read of an unknown key first stores DspRunningNotInHostMode
 * stamped with the current time, so reading creates entries that only Clear removes.
 */
using System;
using System.Collections.Generic;

namespace CyveZo.Ratatosk
{
    public static class BootStateInformation
    {
        /// <summary>
        /// Each value pairs the boot state (First) with the DateTime.Now at which it was set or
        /// first read (Second).
        /// </summary>
        private static readonly Dictionary<String, Pair<BootType, DateTime>> bootStateInformation;
        private class myLockObject { }

        private static readonly myLockObject createLock;
        private static readonly myLockObject myLock;

        /// <summary>
        /// The static constructor runs once before first use; myLock then guards every access to
        /// the dictionary, which is not thread-safe on its own.
        /// </summary>
        static BootStateInformation()
        {
            createLock = new myLockObject();
            lock(createLock)
            {
                myLock = new myLockObject();
                bootStateInformation = new Dictionary<String, Pair<BootType, DateTime>>();
            }
        }

        public static String GetIdentifier(ChannelId channelId)
        {
            // Builds the same key format as the CommunicationDeviceId overload, so both overloads
            // find the same entry for one device and side.
            return channelId.DeviceId.Name + "@" + channelId.Side.ToString();
        }

        public static String GetIdentifier(CommunicationDeviceId deviceId, Side side)
        {
            return deviceId.Name + "@" + side.ToString();
        }

        public static BootType GetBootState(CommunicationDeviceId deviceId, Side side)
        {
            return GetBootState(GetIdentifier(deviceId, side));
        }

        public static BootType GetBootState(ChannelId channelId)
        {
            return GetBootState(GetIdentifier(channelId));
        }

        public static BootType GetBootState(String id)
        {
            lock (myLock)
            {
                // The default entry stored here fixes the time that GetBootStateTime later
                // returns, namely when this first read happened.
                if (!bootStateInformation.ContainsKey(id))
                {
                    bootStateInformation.Add(id, new Pair<BootType, DateTime>(BootType.DspRunningNotInHostMode, DateTime.Now));
                }

                return bootStateInformation[id].First;
            }
        }

        public static DateTime GetBootStateTime(CommunicationDeviceId deviceId, Side side)
        {
            return GetBootStateTime(GetIdentifier(deviceId, side));
        }

        public static DateTime GetBootStateTime(ChannelId channelId)
        {
            return GetBootStateTime(GetIdentifier(channelId));
        }

        public static DateTime GetBootStateTime(String id)
        {
            lock (myLock)
            {
                if (!bootStateInformation.ContainsKey(id))
                {
                    bootStateInformation.Add(id, new Pair<BootType, DateTime>(BootType.DspRunningNotInHostMode, DateTime.Now));
                }

                return bootStateInformation[id].Second;
            }
        }

        public static void SetBootState(String id, BootType state)
        {
            lock (myLock)
            {
                if (bootStateInformation.ContainsKey(id))
                {
                    // The time is always restamped, even when the state is unchanged.
                    bootStateInformation[id] = new Pair<BootType, DateTime>(state, DateTime.Now);
                }
                else
                {
                    bootStateInformation.Add(id, new Pair<BootType, DateTime>(state, DateTime.Now));
                }
            }
        }

        public static void SetBootState(CommunicationDeviceId deviceId, Side side, BootType state)
        {
            SetBootState(GetIdentifier(deviceId, side), state);
        }

        public static void SetBootState(ChannelId channelId, BootType state)
        {
            SetBootState(GetIdentifier(channelId), state);
        }

        public static void Clear(String id)
        {
            lock (myLock)
            {
                // Removing an unknown key does nothing; after Clear, the next read recreates the
                // default entry with a fresh time.
                if (bootStateInformation.ContainsKey(id))
                {
                    bootStateInformation.Remove(id);
                }
            }
        }

        public static void Clear(CommunicationDeviceId deviceId, Side side)
        {
            Clear(GetIdentifier(deviceId, side));
        }

        public static void Clear(ChannelId channelId)
        {
            Clear(GetIdentifier(channelId));
        }
    }
}
