/*
 * Reads per-band gain and power buffers from a device, derives a net input power for each band,
 * and publishes both as curves keyed by band center frequency on the blackboard properties
 * declared above the class. UpdateInputPowerAndPnrGain invokes the "Pnr.ReadFromDevice" command,
 * and a protocol-specific override (BleLir or Legacy) fills the firmware variable symbols. The
 * values are then converted with Conversions.DspDb2Db before the curves are stored.
 * CalculatePnrCurrentInputPower builds matching zero-valued curves from a list of frequencies. The
 * two short arrays are instance state, replaced on every update.
 */
using System;
using System.Collections.Generic;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Numeric;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Algorithm.Palpatine6
{
    [Property("Pnr.CurrentPnrGain", typeof(Curve), CustomSerializerType = typeof(CurveSerializer), IsVisibleOn = "SoundProcessing")]
    [Property("Pnr.CurrentInputPower", typeof(Curve), CustomSerializerType = typeof(CurveSerializer), IsVisibleOn = "SoundProcessing")]
    public class Pnr : BlackboardComponent
    {
        private string power_bufferName = "warppower";
        private string gain_bufferName = "pnr_gain_out";
        private const int totalLengthOfData = 17;
        /// <summary>
        /// The arrays start at this fixed length, but each update replaces them with the device
        /// buffers, so their length then follows the buffers.
        /// </summary>
        private short[] gain_array = new short[totalLengthOfData];
        private short[] power_array = new short[totalLengthOfData];

        public static void CalculatePnrCurrentInputPower(int[] bandCenterFrequencies, out Curve pnr_CurrentInputPower, out Curve pnr_CurrentPnrGain)
        {
            // SortedList keeps keys in ascending order, and Add throws on a duplicate frequency.
            SortedList<double, double> tempSortedList = new SortedList<double, double>();
            for (int i = 0; i < bandCenterFrequencies.GetLength(0); i++)
            {
                tempSortedList.Add((int)bandCenterFrequencies[i], 0);
            }

            pnr_CurrentInputPower = new Curve(tempSortedList);
            pnr_CurrentPnrGain = new Curve(tempSortedList);
        }

        public void UpdateInputPowerAndPnrGain(Channel channel)
        {
            var variables = (List<VariableSymbol>) Blackboard.Commands["Pnr.ReadFromDevice"].Invoke(channel);
            
            // Find returns null when no symbol has that name, so the Value access below would then
            // throw.
            VariableSymbol gain_buffer = variables.Find(s => s.Name.Equals(gain_bufferName));
            VariableSymbol power_buffer = variables.Find(s => s.Name.Equals(power_bufferName));
            
            gain_array = (short[]) gain_buffer.Value;
            power_array = (short[]) power_buffer.Value;

            for (int i = 0; i < gain_array.Length; i++)
            {
                // A gain equal to short.MinValue is not subtracted. Otherwise net power is power
                // minus gain, for example 500 - 200 = 300; the short cast wraps on overflow.
                if (gain_array[i] > short.MinValue)
                {
                    power_array[i] = (short) (power_array[i] - gain_array[i]);
                }

                // Negative results are clamped to zero, so power 100 with gain 300 gives -200,
                // which becomes 0.
                if (power_array[i] <= 0)
                {
                    power_array[i] = 0;
                }
            }

            int totalNumberOfLevels = (int)Blackboard.Properties["NumberOfCompressorBands"].Value;
            int[] localBandCenterFrequencies = (int[])Blackboard.Properties["BandCenterFrequencies"].Value;
            SortedList<double, double> tempSortedList1 = new SortedList<double, double>();
            SortedList<double, double> tempSortedList2 = new SortedList<double, double>();
            // BandCenterFrequencies is indexed by gain position, so it needs at least as many
            // entries as gain_array.
            for (int i = 0; i < gain_array.Length; i++)
            {
                tempSortedList1.Add(localBandCenterFrequencies[i], Conversions.DspDb2Db(gain_array[i]));
                tempSortedList2.Add(localBandCenterFrequencies[i], Conversions.DspDb2Db(power_array[i]));
            }
            Curve pnr_CurrentPnrGainDb = new Curve(tempSortedList1);
            Curve pnr_CurrentInputPowerDb = new Curve(tempSortedList2);

            Blackboard.Properties["Pnr.CurrentPnrGain"].Value = pnr_CurrentPnrGainDb;
            Blackboard.Properties["Pnr.CurrentInputPower"].Value = pnr_CurrentInputPowerDb;
        }
        
        [Hidden]
        public List<VariableSymbol> ReadFromDevice(Channel channel)
        {
            // Only the overrides marked with a protocol return data; this base version throws a
            // BlackboardException.
            throw new BlackboardException("Missing the protocol specific implementation");
        }

        
        [Protocols(Protocols.BleLir)]
        [Override("Pnr.ReadFromDevice")]
        [Hidden]
        public List<VariableSymbol> BleReadFromDevice(Channel channel)
        {
            List<VariableSymbol> variables = new List<VariableSymbol>();
            VariableSymbol gain_buffer = Blackboard.Firmware.Variables[gain_bufferName];
            VariableSymbol power_buffer = Blackboard.Firmware.Variables[power_bufferName];

            // Each word is two bytes, so two 17-word buffers would need 34 words, or 68 bytes.
            var wordCount = gain_buffer.WordCount + power_buffer.WordCount;
            var lengthInBytes = wordCount * 2;
            var values = DirectReadConvert.CombineBytesToShort((byte[])Blackboard.Commands["BleDirectReadHandler.BleReadSymbols"].Invoke(channel, "DirectReadCommandId", (short)12, lengthInBytes), wordCount);

            // The reply is split in order: gain takes the first WordCount values and power takes
            // the rest.
            gain_buffer.Value =  values.GetRange(0, gain_buffer.WordCount);
            power_buffer.Value = values.GetRange(gain_buffer.WordCount, power_buffer.WordCount);    

            variables.Add(gain_buffer);
            variables.Add(power_buffer);

            return variables;
        }

        [Protocols(Protocols.Legacy)]
        [Override("Pnr.ReadFromDevice")]
        [Hidden]
        public List<VariableSymbol> LegacyReadFromDevice(Channel channel)
        {
            List<VariableSymbol> variables = new List<VariableSymbol>();
            VariableSymbol gain_buffer = Blackboard.Firmware.Variables[gain_bufferName];
            VariableSymbol power_buffer = Blackboard.Firmware.Variables[power_bufferName];

            // Each symbol reads itself over the channel, one read per buffer.
            gain_buffer.Read(channel);
            power_buffer.Read(channel);

            variables.Add(gain_buffer);
            variables.Add(power_buffer);

            return variables;
        }
    }
}
