/*
 * Extension helpers on CommandRoot. They dump a root's commands, responses and events as text.
 * They split a root into System-owned and non-System packets. They also turn a root into dispatch
 * items, where GetOwnerType maps each packet's MessageOwner onto one of four dispatch targets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CyveZo.XPlatform.RemoteCommunication.Domain.BaseClasses;

namespace CyveZo.XPlatform.RemoteCommunication.Domain.Utility
{
	public static class CommandRootExtensions
	{
		private static readonly object _writeLock = new object();

		/// <summary>
		/// Writes a header with the sequence number and origin. Then each section gets its count,
		/// e.g. "Commands (2):", followed by one tab-indented line per item. Commands and responses
		/// show type and Id; events show only their type.
		/// </summary>
		public static string DumpAll(this CommandRoot root)
		{
			var sb = new StringBuilder();

			sb.AppendLine($"SequenceNo: {root.SequenceNo}, Origin: {root.Origin}");

			sb.AppendLine($"Commands ({root.Commands.Count}):");
			foreach (var c in root.Commands)
			{
				sb.AppendLine($"\t{c.CommandType}\t {c.Id}");
			}

			sb.AppendLine($"Responses ({root.Responses.Count}):");
			foreach (var r in root.Responses)
			{
				sb.AppendLine($"\t{r.ResponseType}\t {r.Id}");
			}

			sb.AppendLine($"Events ({root.Events.Count}):");
			foreach (var e in root.Events)
			{
				sb.AppendLine($"\t{e.EventType}");
			}

			return sb.ToString();
		}

		public static void DumpToDebug(this CommandRoot root)
		{
			lock (_writeLock)
			{
				if (root.Commands.Any())
				{
					foreach (var command in root.Commands)
					{
					}
				}

				if (root.Responses.Any())
				{
					foreach (var response in root.Responses)
					{
					}
				}

				if (root.Events.Any())
				{
					foreach (var e in root.Events)
					{
					}
				}
			}
		}

		/// <summary>
		/// Builds a new root with the same origin and sequence number and new filtered lists. When
		/// includeMatches is true it keeps the packets owned by System; when false it keeps all
		/// others. LocalClasses is not System here, so the version query lands in the non-System
		/// set.
		/// </summary>
		private static CommandRoot FilterSystemOwnerPackets(this CommandRoot root, bool includeMatches)
		{
			var result = new CommandRoot(
				root.Origin, root.SequenceNo,
				root.Commands.Where(x => (x.CommandType.MessageOwner == MessageOwner.System) == includeMatches).ToList(),
				root.Responses.Where(x => (x.ResponseType.MessageOwner == MessageOwner.System) == includeMatches).ToList(),
				root.Events.Where(x => (x.EventType.MessageOwner == MessageOwner.System) == includeMatches).ToList());

			return result;
		}

		/// <summary>
		/// Keeps every packet not owned by System, including LocalClasses and CustomExtension
		/// packets.
		/// </summary>
		public static CommandRoot GetBlePacketsFromCommandRoot(this CommandRoot root)
		{
			return root.FilterSystemOwnerPackets(false);
		}

		public static CommandRoot GetSystemPacketsFromCommandRoot(this CommandRoot root)
		{
			return root.FilterSystemOwnerPackets(true);
		}

		/// <summary>
		/// Adds commands first, then events, then responses. An empty root yields an empty list.
		/// Each item keeps its root, its dispatch target and its raw owner, so a handler can still
		/// tell, for example, a service packet from a device packet.
		/// </summary>
		internal static List<DispatchItem> CreateDispatchItems(this CommandRoot root)
		{
			var result = new List<DispatchItem>();

			if (root.Commands.Any())
			{
				result.AddRange(root.Commands.Select(x => new DispatchItem(x, root, GetOwnerType(x.CommandType.MessageOwner), x.CommandType.MessageOwner)));
			}

			if (root.Events.Any())
			{
				result.AddRange(root.Events.Select(x => new DispatchItem(x, root, GetOwnerType(x.EventType.MessageOwner), x.EventType.MessageOwner)));
			}

			if (root.Responses.Any())
			{
				result.AddRange(root.Responses.Select(x => new DispatchItem(x, root, GetOwnerType(x.ResponseType.MessageOwner), x.ResponseType.MessageOwner)));
			}

			return result.ToList();
		}

		/// <summary>
		/// Service, characteristic and descriptor packets all route to the device target.
		/// LocalClasses shares the System target, although FilterSystemOwnerPackets keeps
		/// LocalClasses with the non-System packets. Any unlisted owner throws
		/// ArgumentOutOfRangeException, so adding a MessageOwner value requires a case here.
		/// </summary>
		private static DispatchOwnerType GetOwnerType(MessageOwner messageOwner)
		{
			switch (messageOwner)
			{
				case MessageOwner.BleManager:
					return DispatchOwnerType.BleManager;
				case MessageOwner.BleDevice:
				case MessageOwner.BleService:
				case MessageOwner.BleCharacteristic:
				case MessageOwner.BleDescriptor:
					return DispatchOwnerType.BleDevice;
				case MessageOwner.CustomExtension:
					return DispatchOwnerType.CustomExtension;
				case MessageOwner.System:
				case MessageOwner.LocalClasses:
					return DispatchOwnerType.System;
				default:
					throw new ArgumentOutOfRangeException(nameof(messageOwner));
			}
		}
	}
}
