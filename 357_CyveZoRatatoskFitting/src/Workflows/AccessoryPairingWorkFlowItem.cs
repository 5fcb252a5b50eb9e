/*
 * Runs accessory pairing through a strategy chosen at execute time, BLE or legacy. The strategy
 * reports progress, completion and each discovered accessory back through this work-flow item.
 * Discovered accessories are collected in a thread-safe bag, and the caller's handler can stop
 * pairing by returning false.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Ratatosk.Fitting.Workflows
{
	/// <summary>
	/// Base for the pairing strategies. It holds the parent item and forwards progress, completion,
	/// discovery and cancellation checks to it.
	/// </summary>
	abstract class AccessoryPairingWorkFlow
	{
		private readonly AccessoryPairingWorkFlowItem _parent;
		protected FittingSession FittingSession { get; }
		public TimeSpan Duration { get; }

		public abstract void CancelPairing();

		public abstract void InnerExecute();
		public abstract void InnerCancel();
		public abstract void Dispose(bool dispose);

		protected bool IsCancellationPending => _parent.IsCancellationPending;

		protected AccessoryPairingWorkFlow(FittingSession session, TimeSpan duration, AccessoryPairingWorkFlowItem parent)
		{
			FittingSession = session;
			Duration = duration;

			_parent = parent;
		}

		protected void RaiseProgressEvent(AccessoryPairingProgressEventArgs pairingProgressEventArgs)
		{
			_parent.RaiseProgress(pairingProgressEventArgs);
		}

		protected void RaiseCompletedEvent(Exception eaError)
		{
			_parent.RaiseCompleted(eaError);
		}

		protected void ReportAccessory(AccessoryDiscoveredEventArgs ea)
		{
			_parent.ReportAccessory(ea);
		}
	}

	internal class AccessoryPairingWorkFlowItem : WorkFlowItem
	{
		private AccessoryPairingWorkFlow _item;

		/// <summary>
		/// Builds a new snapshot list on each call. ConcurrentBag keeps no insertion order, so the
		/// list order is not discovery order.
		/// </summary>
		public IReadOnlyList<Accessory> Accessories => _accessories.ToList().AsReadOnly();
		public Func<Accessory, bool> AccessoryDiscoveredHandler { get; internal set; }

		private readonly ConcurrentBag<Accessory> _accessories = new ConcurrentBag<Accessory>();
		public Protocols PairingProtocol { get; internal set; } = Protocols.Wireless;

		public AccessoryPairingWorkFlowItem(FittingSession session) : base(session)
		{
			Protocols = Protocols.Ble;
			ExecutionType = WorkFlowExecutionTypes.Sequential | WorkFlowExecutionTypes.Monaural | WorkFlowExecutionTypes.Binaural;
		}

		/// <summary>
		/// Any PairingProtocol other than Ble, including the default Wireless, selects the legacy
		/// strategy. The strategy is kept in _item so that cancel, dispose and ReportAccessory can
		/// reach it.
		/// </summary>
		protected override void InnerExecute()
		{
			if (PairingProtocol == Protocols.Ble)
			{
				_item = new BleAccessoryPairingWorkFlow(FittingSession, Duration, this);
			}
			else
			{
				_item = new LegacyAccessoryPairingWorkFlow(FittingSession, Duration, this);
			}

			_item.InnerExecute();
		}

		public void ReportAccessory(AccessoryDiscoveredEventArgs ea)
		{
			_accessories.Add(ea.Accessory);

			// With no handler, !null is null and ?? yields false, so pairing continues. A handler
			// returning false cancels pairing. The accessory is stored before the handler runs, so
			// a rejected accessory still appears in Accessories.
			if (!AccessoryDiscoveredHandler?.Invoke(ea.Accessory) ?? false)
			{
				_item.CancelPairing();
			}
		}

		protected override void Dispose(bool dispose)
		{
			// _item is null when InnerExecute never ran, hence the null-conditional call.
			_item?.Dispose(dispose);
			base.Dispose(dispose);
		}

		protected override void InnerCancel()
		{
			_item?.InnerCancel();
		}

		public void RaiseProgress(AccessoryPairingProgressEventArgs pairingProgressEventArgs)
		{
			RaiseProgressEvent(pairingProgressEventArgs.Percentage, pairingProgressEventArgs.EventDescription);
		}

		public void RaiseCompleted(Exception eaError)
		{
			RaiseCompletedEvent(eaError);
		}
	}
}
