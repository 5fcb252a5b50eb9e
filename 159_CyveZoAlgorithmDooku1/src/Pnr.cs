/*
 * Reads per-band gain and power values from a device channel, derives each band's input power, and
 * publishes both as frequency curves on the blackboard under the two properties the class
 * attributes declare. A static helper builds zero-filled curves of the same shape.
 */
using System.Collections.Generic;
using System.Linq;

using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Numeric;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Algorithm.Dooku1
{
    [Property("Pnr.CurrentPnrGain", typeof(Curve), CustomSerializerType = typeof(CurveSerializer), IsVisibleOn = "SoundProcessing")]
    [Property("Pnr.CurrentInputPower", typeof(Curve), CustomSerializerType = typeof(CurveSerializer), IsVisibleOn = "SoundProcessing")]
    public class Pnr : BlackboardComponent
    {
        /// <summary>
        /// Both outputs hold one 0.0 point per band centre frequency, so an empty frequency array
        /// gives empty curves.
        /// </summary>
        public static void CalculatePnrCurrentInputPower(int[] bandCenterFrequencies, out Curve pnr_CurrentInputPower, out Curve pnr_CurrentPnrGain)
        {
            pnr_CurrentInputPower = CurveHelper.CreateCurve(bandCenterFrequencies, Enumerable.Repeat(0.0, bandCenterFrequencies.Length).ToList());
            pnr_CurrentPnrGain = CurveHelper.CreateCurve(bandCenterFrequencies, Enumerable.Repeat(0.0, bandCenterFrequencies.Length).ToList());
        }

        public void UpdateInputPowerAndPnrGain(Channel channel)
        {
            // The casts below expect these keys with exactly these array types.
            Dictionary<string, object> pnrStatus = Blackboard.Commands.InvokeReadFromDevice(channel, "pnr_readsymbol_list");
            short[] pnrGainOut = (short[])pnrStatus["pnr_gain_out"];
            int[] agciPower = (int[])pnrStatus["agci_power"];
            short[] inputPower = new short[agciPower.Length];
            // The loop runs over the gain array's length, so agciPower needs at least as many
            // entries.
            for (int band = 0; band < pnrGainOut.Length; band++)
            {
                // Keeps the upper 16 bits of the 32-bit power word.
                var agciPowerInTwoDsp = (agciPower[band] >> 16).ToInt16();
                inputPower[band] = (short)(agciPowerInTwoDsp - pnrGainOut[band]);
                // For example, power 300 with gain 100 gives 200, but gain 400 gives -100, which
                // is clamped to 0.
                inputPower[band] = (short)System.Math.Max(inputPower[band], (short)0);
            }
            var bandCenterFrequencies = Blackboard.Properties.GetBandCenterFrequencies();
            Blackboard.Properties["Pnr.CurrentPnrGain"].Value = CurveHelper.CreateCurve(bandCenterFrequencies, pnrGainOut.FromDSPdB());
            Blackboard.Properties["Pnr.CurrentInputPower"].Value = CurveHelper.CreateCurve(bandCenterFrequencies, inputPower.FromDSPdB());
        }
    }
}
