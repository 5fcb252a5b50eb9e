using System;
using System.Linq;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Product;
using CyveZo.XPlatform.BLE.TALDERIO.Contracts;

namespace CyveZo.OperatingSystem.Dooku2.Controls
{
	/// <summary>
	/// This handler assits with reading suitable operating states of the hearing instrument.
	/// This consists primarily of:
	/// 1. Fit commands are allowed or not allowed.
	/// </summary>
	public class HiStateHandler : BlackboardComponent
	{
		/// <summary>
		/// This method tells wether or not the fit instructions are accepted by the HI.
		/// </summary>
		/// <param name="channel">The connection to the HI.</param>
		public bool IsFittingCurrentlyAllowed(Channel channel)
		{
			var state = ReadHearingInstrumentState(channel);
			return state.HasFlag(HearingInstrumentState.FittingIsAllowed);
		}

		/// <summary>
		/// Determines the HearingInstrumentState from a fitHiState value.
		/// </summary>
		public HearingInstrumentState GetHearingInstrumentState(byte[] fitHiState)
		{
			if (fitHiState == null)
				throw new ArgumentNullException(nameof(fitHiState));
			if (!fitHiState.Any())
				throw new BlackboardException("The fitHiState byte-array is empty");

			var value = fitHiState[0];
			var state = (HearingInstrumentState)value;

			// Enum.ToString returns the number when no named value or flag combination matches,
			// which marks the byte as undefined.
			if (state.ToString() == value.ToString())
				throw new BlackboardException($"The fitHiState byte[0] has an invalid value (bitpattern='{Convert.ToString(value,2).PadLeft(8,'0')}')");

			return state;
		}

		/// <summary>
		/// Returns the current hearing instrument state.
		/// </summary>
		/// <param name="channel">BLE connection</param>
		public HearingInstrumentState ReadHearingInstrumentState(Channel channel)
		{
			if (channel == null)
				throw new ArgumentNullException(nameof(channel));

			var readData = new byte[1];
			//Check connection type
			if (channel.CurrentProtocol == Protocols.Ble)
			{
				channel.ReadGatt(BleFitCharacteristics.HiState, readData);
			}
			else
			{
				// Non-BLE links have no state characteristic, so a fixed state value is used
				// instead, for which fitting is treated as allowed.
				readData[0] = 5;
			}

			return GetHearingInstrumentState(readData);
		}

	}
}
