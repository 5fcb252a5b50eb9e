/*
 * Maps L2CAP channel IDs to the channel objects that receive on them. IDs 1 to 9 sit in a fixed
 * array slot, and every larger ID goes in a concurrent dictionary. Every public method rejects ID
 * 0. A reservation stores a null value in the dictionary, so the ID is taken without a receiver.
 * SubscribeToChannel can later replace that placeholder with a real channel, and
 * RemoveReservedChannel releases it.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Runtime.CompilerServices;
using NLog;
using CyveZo.Nibelung.Communication.Base.L2CAP;

namespace CyveZo.Nibelung.L2CAP
{
	internal class ChannelReceiverMap : IChannelReceiverMap
	{
		private readonly ConcurrentDictionary<ushort, IL2CapChannel> _channelReceivers;
		/// <summary>
		/// Indexed directly by channel ID. Slot 0 is never used because ID 0 is rejected.
		/// </summary>
		private readonly IL2CapChannel[] _simpleReceivers;
		private const int SimpleReceiverCount = 10;
		private const ushort FirstCustomChannelIdToUse = 0x40;	// CID 0x40-0x7f (Used for allocation of unique CIDs free to choose for bi-directional data channels)
		/// <summary>
		/// A null value in the dictionary marks an ID as reserved but without a receiver yet.
		/// </summary>
		private static readonly IL2CapChannel ReservedChannel = null;

		private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

		public ChannelReceiverMap ()
		{
			_channelReceivers = new ConcurrentDictionary<ushort, IL2CapChannel> ();
			_simpleReceivers = new IL2CapChannel[SimpleReceiverCount];
		}

		public bool SubscribeToChannel (ushort channelId, IL2CapChannel channel)
		{
			ValidateChannelId (channelId);
			if (channel == null) {
				throw new ArgumentNullException (nameof (channel));
			}

			// Returns true only when the array slot was empty. An existing subscriber is replaced
			// either way.
			if (channelId < SimpleReceiverCount) {
				bool previousChannelWasNotNull = _simpleReceivers [channelId] != null;
				_simpleReceivers [channelId] = channel;
				return !previousChannelWasNotNull;
			}

			bool wasAdded = false;

			// Only the add factory sets wasAdded, so the result is true when the ID had no entry.
			// Replacing an entry, including a reserved placeholder, returns false.
			_channelReceivers.AddOrUpdate (channelId, id => {
				wasAdded = true;
				return channel;
			}, (id, _) => channel);

			return wasAdded;
		}

		public bool RemoveSubscription (ushort channelId, IL2CapChannel expectedChannel)
		{
			ValidateChannelId (channelId);

			if (channelId < SimpleReceiverCount) {
				IL2CapChannel c = _simpleReceivers [channelId];
				if (c == null) {
					Logger.Error ("RemoveSubscription: ChannelId not found: {0}", channelId);
					return false;
				}

				// A null expectedChannel removes whatever is subscribed. Otherwise the stored
				// reference must match.
				if (expectedChannel != null && c != expectedChannel) {
					Logger.Error ("RemoveSubscription: ChannelId found but channel object doesn't match. Not removed! (ChannelId: {0})", channelId);
					return false;
				}

				_simpleReceivers [channelId] = null;
				return true;
			}

			IL2CapChannel removed;
			if (!_channelReceivers.TryGetValue (channelId, out removed)) {
				Logger.Error ("RemoveSubscription: ChannelId not found: {0}", channelId);
				return false;
			}

			// A reserved placeholder holds null, so it matches only a null expectedChannel.
			if (expectedChannel == null || removed == expectedChannel) {
				return _channelReceivers.TryRemove (channelId, out removed);
			}

			Logger.Error ("RemoveSubscription: ChannelId found but channel object doesn't match. Not removed! (ChannelId: {0})", channelId);
			return false;
		}

		public IL2CapChannel GetSubscriber (ushort channelId)
		{
			ValidateChannelId (channelId);

			if (channelId < SimpleReceiverCount) {
				return _simpleReceivers [channelId];
			}

			IL2CapChannel channel;
			// A missing ID and a reserved placeholder both yield null.
			_channelReceivers.TryGetValue (channelId, out channel);
			return channel;
		}

		public bool IsChannelActive (ushort channelId)
		{
			ValidateChannelId (channelId);

			if (channelId < SimpleReceiverCount) {
				return _simpleReceivers [channelId] != null;
			}

			IL2CapChannel channel;
			// A reserved placeholder counts as active here, because TryGetValue succeeds on it.
			return _channelReceivers.TryGetValue (channelId, out channel);
		}

		public bool IsReservedChannel (ushort channelId)
		{
			ValidateChannelId (channelId);

			IL2CapChannel channel;
			// Only the dictionary is checked, so IDs below 10 are never reported as reserved.
			return _channelReceivers.TryGetValue (channelId, out channel) && channel == ReservedChannel;
		}

		public ushort ReserveNextAvailableChannel ()
		{
			// The search starts at the larger of the highest existing key and 0x40. For example,
			// with keys {0x40, 0x41} it tries 0x41, which fails, and then takes 0x42. Freed IDs
			// below the highest key are not reused.
			ushort startIndex = _channelReceivers.IsEmpty
				? FirstCustomChannelIdToUse
				: Math.Max(_channelReceivers.Keys.OrderBy(i => i).Last(), FirstCustomChannelIdToUse);

			while (true)
			{
				if (_channelReceivers.TryAdd(startIndex, ReservedChannel))
				{
					return startIndex;
				}

				startIndex++;
			}
		}

		public bool RemoveReservedChannel(ushort channelId)
		{
			ValidateChannelId(channelId);

			IL2CapChannel channel;
			// A real channel under the ID blocks removal. An absent ID falls through to TryRemove,
			// which fails and logs.
			if (_channelReceivers.TryGetValue (channelId, out channel) && channel != ReservedChannel) {
				Logger.Error($"RemoveReservedChannel: Trying to remove normal not-reserved channel: {channelId}");
				return false;
			}

			if (!_channelReceivers.TryRemove (channelId, out channel)) {
				Logger.Error($"RemoveReservedChannel: Trying to remove reserved channel: {channelId} but it doesn't exist");
				return false;
			}

			return true;
		}
		
		[MethodImpl (MethodImplOptions.AggressiveInlining)]
		private static void ValidateChannelId (ushort channelId)
		{
			if (channelId == 0) {
				throw new ArgumentOutOfRangeException (nameof (channelId), "channelId cannot be 0");
			}
		}
	}
}
