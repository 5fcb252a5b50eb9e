/*
 * Base for every fitting workflow step, and the factory that turns a requested operation into an
 * ordered sequence of steps for the session's protocol. Execute and Cancel wrap the derived
 * InnerExecute and InnerCancel, so outcomes, exceptions included, are reported through
 * OnOperationCompleted rather than thrown. A step reports progress on a 0..100 scale, which
 * BoundPercentage rescales into the item's ProgressStartPercentage..ProgressEndPercentage slice.
 * ExecutionType and Protocols are set by subclasses at construction.
 */
using System;
using System.Collections.Generic;
using CyveZo.Ratatosk.Helpers;
using NLog;

namespace CyveZo.Ratatosk.Fitting.Workflows
{
	public abstract class WorkFlowItem : IDisposable, IReportProgress, IReportCompletion
	{
		/// <summary>
		/// Copied into every progress event args, so listeners can tell items apart.
		/// </summary>
		internal int Id { get; set; }

		protected FittingSession FittingSession { get; }

		/// <summary>
		/// Static, so it is shared by this class and all its subclasses.
		/// </summary>
		internal static Logger logger = LogManager.GetLogger("Ratatosk.WorkFlow");

		public WorkFlowExecutionTypes ExecutionType { get; protected set; }

		public Protocols Protocols { get; protected set; }

		public TimeSpan Duration { get; set; }

		public event EventHandler<OperationProgressEventArgs> OnProgressChanged;

		public event EventHandler<OperationCompletedEventArgs> OnOperationCompleted;

		/// <summary>
		/// This is an iterator. Nothing is built, and no NotSupportedException or
		/// ArgumentOutOfRangeException is thrown, until the result is enumerated. Each enumeration
		/// creates new items and re-reads the session options and protocol.
		/// </summary>
		public static IEnumerable<WorkFlowItem> CreateWorkFlowItemSequence(FittingSession session, WorkFlowItemType type)
		{
			switch (type)
			{
				case WorkFlowItemType.Detection:
					yield return new LegacyDetectionWorkFlowItem(session);
					break;

				case WorkFlowItemType.DirectConnection:
					yield return new BleDirectConnectDeviceWorkFlowItem(session);
					yield return new BleAuthenticateWorkFlowItem(session);
					yield return new BleFindServiceWorkflowItem(session);
					if (session.Options.ShouldCreateHi)
					{
						yield return new BleCreateAndPairWorkFlowItem(session);
					}
					if (session.Options.ShouldEnableFittingMode)
					{
						yield return new BleFittingModeWorkFlowItem(session);
					}
					if (session.Options.ShouldInitializeLola)
					{
						yield return new BleInitializeLolaWorkFlowItem(session);
					}
					yield return new BleFinalizeConnectWorkFlowItem(session);
					break;

				case WorkFlowItemType.Connection:
					// Legacy is tested first, so a protocol value carrying both the Legacy and Ble
					// flags takes the legacy path.
					if ((session.CurrentProtocol).HasFlag(Protocols.Legacy))
					{
						if (session.Options.ShouldEnableFittingMode)
						{
							yield return new LegacyI2CBootHostConnectedWorkFlowItem(session);
						}
						yield return new LegacyI2CAssignSidesWorkFlowItem(session);
						if (session.Options.ShouldEnableFittingMode)
						{
							yield return new LegacyI2CPollNetworkStatusWorkFlowItem(session);
						}
						yield return new LegacyCreateHearingInstrumentsWorkFlowItem(session);
					}
					else if (session.CurrentProtocol.HasFlag(Protocols.Ble))
					{
						yield return new BleConnectDeviceWorkFlowItem(session);
						yield return new BleAuthenticateWorkFlowItem(session);
						if (session.Options.DoBleBonding)
						{
							yield return new BleBondingWorkFlowItem(session);
						}
						yield return new BleFindServiceWorkflowItem(session);
						if (session.Options.ShouldCreateHi)
						{
							yield return new BleCreateAndPairWorkFlowItem(session);
						}
						if (session.Options.ShouldEnableFittingMode)
						{
							yield return new BleFittingModeWorkFlowItem(session);
						}
						if (session.Options.ShouldInitializeLola)
						{
							yield return new BleInitializeLolaWorkFlowItem(session);
						}
						yield return new BleFinalizeConnectWorkFlowItem(session);
					}
					else
					{
						throw new NotSupportedException($"{type} not supported for protocol: {session.CurrentProtocol}");
					}

					break;

				case WorkFlowItemType.Synchronization:
					// Exact comparison, not HasFlag: only a value equal to Ble alone gets the BLE
					// item, and combined flags go to the legacy item. FinalProgramming,
					// Reconfigure, StartProgram and StopProgram use the same test.
					if (session.CurrentProtocol != Protocols.Ble)
					{
						yield return new LegacySynchronizationWorkFlowItem(session);
					}
					else
					{
						yield return new BleSynchronizationWorkFlowItem(session);
					}
					break;

				case WorkFlowItemType.FinalProgramming:
					if (session.CurrentProtocol != Protocols.Ble)
					{
						yield return new LegacyFinalProgrammingWorkFlowItem(session);
					}
					else
					{
						yield return new BleFinalProgrammingWorkFlowItem(session);
					}
					break;

				case WorkFlowItemType.WriteImage:
					// Accepts a value with either flag set; the same item type serves both.
					if (!session.CurrentProtocol.HasFlag(Protocols.Ble) && !session.CurrentProtocol.HasFlag(Protocols.Legacy))
					{
						throw new NotSupportedException($"Write Image is only supported over BLE or I2C but not {session.CurrentProtocol}");
					}

					yield return new WriteImageWorkFlowItem(session);
					break;

				case WorkFlowItemType.WriteImageAccessory:
					if (!session.CurrentProtocol.HasFlag(Protocols.Ble))
					{
						throw new NotSupportedException(
							$"Write Image Accessory is only supported over BLE but not {session.CurrentProtocol}");
					}
					yield return new AccessoryFirmwareUpdateWorkflowItem(session);
					break;
				case WorkFlowItemType.AccessoryPairing:
					yield return new AccessoryPairingWorkFlowItem(session);
					break;

				case WorkFlowItemType.Reconfigure:
					if (session.CurrentProtocol != Protocols.Ble)
					{
						yield return new LegacyReconfigurationWorkFlowItem(session);
					}
					else
					{
						yield return new BleReconfigurationWorkFlowItem(session);
					}
					break;

				case WorkFlowItemType.StartProgram:
					if (session.CurrentProtocol == Protocols.Ble)
					{
						yield return new BleStartProgramWorkItem(session);
					}
					else
					{
						yield return new LegacyStartProgramWorkFlowItem(session);
					}

					break;

				case WorkFlowItemType.StopProgram:
					if (session.CurrentProtocol == Protocols.Ble)
					{
						yield return new BleStopProgramWorkFlowItem(session);
					}
					else
					{
						yield return new LegacyStopProgramWorkFlowItem(session);
					}

					break;

				case WorkFlowItemType.SettingsTransfer:
					// The legacy sequence boots the host both before assigning sides and again
					// after final programming. The BLE sequence always bonds, unlike Connection,
					// where bonding depends on DoBleBonding.
					if (session.CurrentProtocol.HasFlag(Protocols.Legacy))
					{
						yield return new LegacyI2CBootHostConnectedWorkFlowItem(session);
						yield return new LegacyI2CAssignSidesWorkFlowItem(session);
						yield return new LegacyI2CPollNetworkStatusWorkFlowItem(session);
						yield return new TransferSettingsWorkFlowItem(session);
						yield return new LegacyFinalProgrammingWorkFlowItem(session);
						yield return new LegacyI2CBootHostConnectedWorkFlowItem(session);
					}
					else if (session.CurrentProtocol.HasFlag(Protocols.Ble))
					{
						yield return new BleConnectDeviceWorkFlowItem(session);
						yield return new BleAuthenticateWorkFlowItem(session);
						yield return new BleBondingWorkFlowItem(session);
						yield return new BleFindServiceWorkflowItem(session);
						yield return new TransferSettingsWorkFlowItem(session);
						yield return new BleFinalProgrammingWorkFlowItem(session);
						yield return new BootDeviceWorkFlowItem(session);
					}
					else
					{
						throw new NotSupportedException($"{type} not supported for protocol: {session.CurrentProtocol}");
					}
					break;

				default:
					throw new ArgumentOutOfRangeException(nameof(type), $"Unknown work flow item type: {type}");
			}
		}

		/// <summary>
		/// Rejects a null session, or one with no communication device, before anything is stored.
		/// </summary>
		protected WorkFlowItem(FittingSession session)
		{
			if (session == null)
			{
				throw new ArgumentNullException(nameof(session));
			}

			if (session.CommunicationDevice == null)
			{
				throw new ArgumentException("CommunicationDevice not set");
			}

			FittingSession = session;
		}

		protected abstract void InnerExecute();

		public bool IsCancellationPending => FittingSession.IsCancellationPending;

		public int ProgressStartPercentage { get; set; }

		public int ProgressEndPercentage { get; set; } = 100;

		/// <summary>
		/// No exception escapes: success raises completed with no error, and failure raises it with
		/// the exception.
		/// </summary>
		public void Execute()
		{
			try
			{
				InnerExecute();
				RaiseCompletedEvent();
			}
			catch (Exception ex)
			{
				RaiseCompletedEvent(ex);
			}
		}

		/// <summary>
		/// Completion is also reported after cancellation, whether or not InnerCancel did anything.
		/// </summary>
		public void Cancel()
		{
			try
			{
				InnerCancel();
				RaiseCompletedEvent();
			}
			catch (Exception ex)
			{
				RaiseCompletedEvent(ex);
			}
		}

		protected virtual void InnerCancel()
		{
		}

		public void Dispose()
		{
			Dispose(true /*dispose*/);
		}

		/// <summary>
		/// Clears all subscribers, so the item no longer references its listeners.
		/// </summary>
		protected virtual void Dispose(bool dispose)
		{
			OnProgressChanged = null;
			OnOperationCompleted = null;
		}

		protected void RaiseCompletedEvent(Exception error = null)
		{
			FittingSession.LogTrace("The workflow item gets the completed event");

			EventHelpers.InvokeUserEvent(logger, this, "OperationCompleted", OnOperationCompleted, 
				new OperationCompletedEventArgs(error));
		}

		protected void RaiseProgressEvent(int percentage)
		{
			RaiseProgressEvent(percentage, null);
		}

		/// <summary>
		/// The description goes through string.Format with args and is sent at
		/// ProgressStartPercentage.
		/// </summary>
		protected void RaiseProgressEvent(string description, params object[] args)
		{
			RaiseProgressEvent(ProgressStartPercentage, string.Format(description, args));
		}

		/// <summary>
		/// Args are built only when there is a subscriber, and the percentage passes through
		/// BoundPercentage first.
		/// </summary>
		protected void RaiseProgressEvent(int percentage, string description)
		{
			if (OnProgressChanged != null)
			{
				var e = new WorkFlowItemProgressEventArgs(Id, BoundPercentage(percentage), description);
				EventHelpers.InvokeUserEvent<OperationProgressEventArgs>(logger, this, "ProgressChanged", OnProgressChanged, e);
			}
		}

		/// <summary>
		/// Maps 0..100 into start..end using integer division. With start 20 and end 60: 50 gives
		/// 20 + 2000/100 = 40, 1 gives 20 + 40/100 = 20, and 100 gives 60.
		/// </summary>
		protected int BoundPercentage(int percentage)
		{
			return ProgressStartPercentage + (percentage * (ProgressEndPercentage - ProgressStartPercentage)) / 100;
		}
	}
}
