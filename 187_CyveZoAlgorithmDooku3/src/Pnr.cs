/*
 * Keeps per-band PNR gain and input-power curves on the blackboard, plus a fine-tuner flag. The
 * transformations set the flag from the mode string and seed both curves with zeros so they exist
 * before any device read. UpdateInputPowerAndPnrGain then overwrites both curves with values
 * measured for one channel.
 */
using System.Linq;
using MathNet.Numerics.LinearAlgebra;
using CyveZo.Algorithm.Core;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Core;
using CyveZo.Ratatosk.Numeric;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Algorithm.Dooku3
{
    [Property("Pnr.CurrentPnrGain", typeof(Curve),
        CustomSerializerType = typeof(CurveSerializer),
        IsVisibleOn = "SoundProcessing")]
    [Property("Pnr.CurrentInputPower", typeof(Curve),
        CustomSerializerType = typeof(CurveSerializer),
        IsVisibleOn = "SoundProcessing")]
    [Property("FineTunerPnrEnable", typeof(bool), DefaultValue = false)]
    public class Pnr : BlackboardComponent
    {
        [PropertyTransformation]
        public static void FineTunerPnrEnable(string pnr_Mode, out bool fineTunerPnrEnable)
        {
            // This is an exact, case-sensitive match, so only "PerEnvironment" gives true; any
            // other mode, null included, gives false.
            fineTunerPnrEnable = pnr_Mode == "PerEnvironment";
        }

        [PropertyTransformation]
        public static void CalculatePnrCurrentInputPower(int[] bandCenterFrequencies,
            out Curve pnr_CurrentInputPower, out Curve pnr_CurrentPnrGain)
        {
            // Both curves get the same X values and an equal-length list of zeros, so three bands
            // give three 0.0 points each.
            pnr_CurrentInputPower =
                CurveHelper.CreateCurve(bandCenterFrequencies, Enumerable.Repeat(0.0, bandCenterFrequencies.Length).ToList());
            pnr_CurrentPnrGain =
                CurveHelper.CreateCurve(bandCenterFrequencies, Enumerable.Repeat(0.0, bandCenterFrequencies.Length).ToList());
        }

        public void UpdateInputPowerAndPnrGain(Channel channel)
        {
            var pnrReadSymbolList = Blackboard.Commands.InvokeReadFromDevice<PnrReadSymbolList>(channel);
            var pnrGain = pnrReadSymbolList.GainArray;
            var pnrPower = pnrReadSymbolList.AgciPower;
            if (pnrReadSymbolList.IsAudioMuted) { pnrGain -= -120d; }
            // The upper 16 bits of each power word are converted to dB, and each band's gain is
            // then subtracted from it, so the power and gain arrays must have the same length.
            var inputPower = pnrPower.Select(p => (p >> 16).FromDSPdB()).ToVector() - pnrGain;
            // Negative results are raised to 0, so 5 dB of power with 8 dB of gain gives 0 instead
            // of -3.
            inputPower = Matlab.max(inputPower, 0d);
            var centerFreq = Blackboard.Properties.GetBandCenterFrequencies();
            Blackboard.Properties["Pnr.CurrentPnrGain"].Value =
                CurveHelper.CreateCurve(centerFreq, pnrGain);
            Blackboard.Properties["Pnr.CurrentInputPower"].Value =
                CurveHelper.CreateCurve(centerFreq, inputPower);
        }
    }
}
