/*
 * Decodes the instrument's one-byte state into HearingInstrumentState flags, reading it over BLE
 * GATT or assuming fitting is allowed on other protocols; IsFittingCurrentlyAllowed tests one flag
 * of that result.
 */
using System.Linq;
using CyveZo.Ratatosk.Product;
using CyveZo.XPlatform.BLE.TALDERIO.Contracts;

namespace CyveZo.Ratatosk.Platforms.OperatingSystem.Dooku1
{
    public class HiStateHandler : BlackboardComponent
    {
        public bool IsFittingCurrentlyAllowed(Channel channel)
        {
            var hiState = ReadHearingInstrumentState(channel);

            return hiState.HasFlag(HearingInstrumentState.FittingIsAllowed);
        }

        public HearingInstrumentState GetHearingInstrumentState(byte[] fitHiState)
        {
            if (fitHiState == null)
                throw new System.ArgumentNullException(nameof(fitHiState));
            if (!fitHiState.Any())
                throw new BlackboardException("The fitHiState byte-array is empty");
            var bitpattern = fitHiState[0];
            var hiState = (HearingInstrumentState)bitpattern; 

            // Enum.ToString falls back to the plain number when the byte matches no defined name,
            // so equal strings mark an invalid byte; the error shows it as eight binary digits.
            if(hiState.ToString() == bitpattern.ToString())
                throw new BlackboardException(string.Format("The fitHiState byte[0] has an invalid value (bitpattern='{0}')", System.Convert.ToString(bitpattern, 2).PadLeft(8, '0')));
                
            return hiState;
        }

        public HearingInstrumentState ReadHearingInstrumentState(Channel channel)
        {
            if (channel == null)
                throw new System.ArgumentNullException(nameof(channel));

            var fitHiStateRaw = new byte[1];

            // Non-BLE channels get a fixed state with FittingIsAllowed and Fitting set, so
            // IsFittingCurrentlyAllowed always returns true for them.
            if (channel.CurrentProtocol == Protocols.Ble)
            {
                channel.ReadGatt(BleFitCharacteristics.HiState, fitHiStateRaw);
            }
            else
                fitHiStateRaw[0] = (byte)HearingInstrumentState.FittingIsAllowed | (byte)HearingInstrumentState.Fitting;

            return GetHearingInstrumentState(fitHiStateRaw);
        }
    }
}
