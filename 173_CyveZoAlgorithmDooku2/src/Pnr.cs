using System.Linq;
using MathNet.Numerics.LinearAlgebra;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Core;
using CyveZo.Ratatosk.Numeric;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Algorithm.Dooku2
{
    /// <summary>
    /// Both properties are filled by UpdateInputPowerAndPnrGain.
    /// </summary>
    [Property("Pnr.CurrentPnrGain", typeof(Curve), CustomSerializerType = typeof(CurveSerializer), IsVisibleOn = "SoundProcessing")]
    [Property("Pnr.CurrentInputPower", typeof(Curve), CustomSerializerType = typeof(CurveSerializer), IsVisibleOn = "SoundProcessing")]
    public class Pnr : BlackboardComponent
    {
        /// <summary>
        /// Both outputs get one zero-valued point per band frequency, so an empty array gives empty
        /// curves.
        /// </summary>
        public static void CalculatePnrCurrentInputPower(int[] bandCenterFrequencies, out Curve pnr_CurrentInputPower, out Curve pnr_CurrentPnrGain)
        {
            pnr_CurrentInputPower = CurveHelper.CreateCurve(bandCenterFrequencies, Enumerable.Repeat(0.0, bandCenterFrequencies.Length).ToList());
            pnr_CurrentPnrGain = CurveHelper.CreateCurve(bandCenterFrequencies, Enumerable.Repeat(0.0, bandCenterFrequencies.Length).ToList());
        }

        public void UpdateInputPowerAndPnrGain(Channel channel)
        {
            // The keys "pnr_gain_out", "agci_power" and "osAudioMuted" must all be present in this
            // readout.
            var tupleGone = Blackboard.Commands.InvokeReadFromDevice(channel, "pnr_readsymbol_list");

            var pnrGaindB = ((short[]) tupleGone["pnr_gain_out"]).FromDSPdB().ToVector();
            var agciPower = (int[]) tupleGone["agci_power"];
            var osAudioMuted = ((short) tupleGone["osAudioMuted"]).FromBool();

            //The gain readout from the DSP will not be correct if the audio is muted.
            if (osAudioMuted)
            {
                // Subtracting -120 raises every band's gain by 120 dB before it is used below.
                pnrGaindB -= -120;
            }

            //Take output power in and remove the pnr gain to get the "original" input power.
            var agciPowerInputdB = agciPower.Select(p => (p >> 16).FromDSPdB()).ToVector();
            // Removing the gain reverses what PNR applied: a measured 60 dB with -10 dB gain gives
            // 70 dB input.
            var adjustedInputPowerInputdB = agciPowerInputdB - pnrGaindB;

            // AGCi cannot tell the difference between gain applied later in the chain and no gain. Adjust values to
            // differentiate. Power values in each band may only be increased so that pnr can be applied.
            // agcI use 2 bit for fraction of dB, therefore it is reasonable to eliminate eps value -1/4 and lower.
            adjustedInputPowerInputdB = Matlab.max(adjustedInputPowerInputdB, 0);
            
            var bandCenterFrequencies = Blackboard.Properties.GetBandCenterFrequencies();
            var pnrCurve = CurveHelper.CreateCurve(bandCenterFrequencies, pnrGaindB);
            var inputPowerCurve = CurveHelper.CreateCurve(bandCenterFrequencies, adjustedInputPowerInputdB);

            // These names must match the Property attributes on the class, or the curves are
            // published under undeclared properties.
            Blackboard.Properties["Pnr.CurrentPnrGain"].Value = pnrCurve;
            Blackboard.Properties["Pnr.CurrentInputPower"].Value = inputPowerCurve;
        }
    }
}
