/*
 * Loads feedback-cancellation start-up data from a MATLAB script log, puts each value on the
 * blackboard, and then triggers writing and saving of that data. The sample rate in the log must
 * equal the blackboard's SampleRate. The front maximum-stable-gain array becomes a curve whose
 * points are spaced evenly up to half that rate. Dual-only data (the C coefficients, rear gain
 * curve and rear response) is read only for the omni-and-dual type and is otherwise reset to
 * property defaults. The two commands run last, after every property has been set.
 */
using System;
using MathNet.Numerics.Distributions;
using MathNet.Numerics.LinearAlgebra;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Numeric;
using CyveZo.Ratatosk.Product;
using CyveZo.Algorithm.Core;
using System.Collections.Generic;

namespace CyveZo.Algorithm.Palpatine6
{
    [Property("InternalDfsInitialization.LoggingEnabled", typeof(bool), IsVisibleOn = "*", FromConfiguration = true, DefaultValue = false)]
    [Property("InternalDfsInitialization.LogFileName", typeof(string), IsVisibleOn = "*", FromConfiguration = true, DefaultValue = "")]
    [Property("InternalDfsInitialization.LogFullFileName", typeof(string), DefaultValue = "", IsVisibleOn = "*")]

    public class InternalDfsInitialization : BlackboardComponent
    {
        public void FakeInit(Channel channel, HearingInstrument hi, String dfsLogFileName)
        {
            var fixedFBCFilter = new FixedFeedbackCorrectionFilter();

            var matlabScriptReader = new MatlabScriptReader(dfsLogFileName);
            var type = "";
            // The type string read here decides below whether the dual fields are read.
            matlabScriptReader.Read("DFSInit.DFSType", out type);

            var sampleRate = matlabScriptReader.Read("DFSInit.Samplerate");
            // The curve frequencies below are derived from this rate, so a mismatch with the
            // device stops the load before any blackboard property is changed.
            if ((int) Blackboard.Properties["SampleRate"].Value != sampleRate)
            {
                throw new ArgumentException("The sample rate does not match the device");
            }
            var bandwidth = matlabScriptReader.Read("DFSInit.Bandwidth");
            Blackboard.Properties[DfsInitProp.DfsInitData.Bandwidth].Value = (int)bandwidth;
            // Any type string other than TypeOmni is stored as TypeOmniAndDual, while the dual
            // branches below run only on an exact TypeOmniAndDual match.
            Blackboard.Properties[DfsInitProp.DfsInitData.DfsType].Value = type.Equals(DfsInitProp.TypeOmni)
                ? DfsInitProp.TypeOmni
                : DfsInitProp.TypeOmniAndDual;
            fixedFBCFilter.a = matlabScriptReader.ReadArray("DFSInit.fixed_fbc_filter.a");
            fixedFBCFilter.b = matlabScriptReader.ReadArray("DFSInit.fixed_fbc_filter.b");
            Blackboard.Properties[DfsInitProp.DfsInitData.ACoefficients].Value = fixedFBCFilter.a;
            Blackboard.Properties[DfsInitProp.DfsInitData.BCoefficients].Value = fixedFBCFilter.b;

            var frontMsg = matlabScriptReader.ReadArray("DFSInit.front.msg_dfs_off");
            // Point k sits at k / N * sampleRate / 2 for an array of N values; 128 values at 15625
            // Hz are spaced about 61 Hz apart, from 0 to about 7751 Hz.
            var nMsgFrequencies = Matlab.linspace(0, frontMsg.Length - 1, frontMsg.Length) / frontMsg.Length * sampleRate / 2;
            var msgFreqSpline = new SortedList<double, double>();
            for (int i = 0; i < nMsgFrequencies.Length; i++)
            {
                msgFreqSpline.Add(nMsgFrequencies[i], frontMsg[i]);
            }
            Blackboard.Properties[DfsInitProp.DfsInitData.MaximumStableGainOmni].Value = new Curve(msgFreqSpline);

            Vector delays = matlabScriptReader.ReadArray("DFSInit.bulkdelays");

            Blackboard.Properties[DfsInitProp.DfsInitData.BulkDelays].Value = delays;
            Blackboard.Properties[DfsInitProp.DfsInit.init_resp_front].Value = matlabScriptReader.ReadArray("DFSInit.init_resp_front");
            // The a, c and out scales go only into the filter object, while b_scale also feeds the
            // BScale property.
            fixedFBCFilter.a_scale = matlabScriptReader.Read("DFSInit.fixed_fbc_filter.a_scale");
            fixedFBCFilter.b_scale = matlabScriptReader.Read("DFSInit.fixed_fbc_filter.b_scale");
            fixedFBCFilter.out_scale = matlabScriptReader.Read("DFSInit.fixed_fbc_filter.out_scale");
            Blackboard.Properties[DfsInitProp.DfsInitData.BScale].Value = fixedFBCFilter.b_scale;

            if (type.Equals(DfsInitProp.TypeOmniAndDual))
            {
                fixedFBCFilter.c = matlabScriptReader.ReadArray("DFSInit.fixed_fbc_filter.c");
                Blackboard.Properties[DfsInitProp.DfsInitData.CCoefficients].Value = fixedFBCFilter.c;
                var rearMsg = matlabScriptReader.ReadArray("DFSInit.rear.msg_dfs_off");
                rearMsg = Matlab.min(rearMsg, frontMsg);
                var msgFreqSpline2 = new SortedList<double, double>();
                for (int i = 0; i < nMsgFrequencies.Length; i++)
                {
                    msgFreqSpline2.Add(nMsgFrequencies[i], rearMsg[i]);
                }
                Blackboard.Properties[DfsInitProp.DfsInitData.MaximumStableGainDual].Value = new Curve(msgFreqSpline2);
                fixedFBCFilter.c_scale = matlabScriptReader.Read("DFSInit.fixed_fbc_filter.c_scale");
                Blackboard.Properties[DfsInitProp.DfsInit.init_resp_rear].Value = matlabScriptReader.ReadArray("DFSInit.init_resp_rear");
            }
            else
            {
                // Without dual data, the C coefficients and the dual curve fall back to property
                // defaults, so values from an earlier omni-and-dual load do not remain.
                Blackboard.Properties[DfsInitProp.DfsInitData.CCoefficients].Value =
                     Blackboard.Properties[DfsInitProp.DfsInitData.CCoefficients].DefaultValue;
                Blackboard.Properties[DfsInitProp.DfsInitData.MaximumStableGainDual].Value =
                    Blackboard.Properties[DfsInitProp.DfsInitData.MaximumStableGainDual].DefaultValue;
            }
            // Stored only after all coefficients and scales are filled in, including c and c_scale
            // for the dual type.
            Blackboard.Properties[DfsInitProp.DfsInit.fixed_fbc_filter].Value = fixedFBCFilter;

            var fbgOmni = (Vector)Blackboard.Properties[AfgcInitProp.FeedbackPathReferenceGain.Omni].Value;
            var matlabFbgOmni = matlabScriptReader.ReadArray("DFSInit.Afgc.FeedbackPathReferenceGain.Omni");

            // A log array whose length differs from the current reference gain vector is ignored,
            // and the current value stays.
            if (matlabFbgOmni.Length == fbgOmni.Length)
            {
                Blackboard.Properties[AfgcInitProp.FeedbackPathReferenceGain.Omni].Value = matlabFbgOmni;
            }

            if (type.Equals(DfsInitProp.TypeOmniAndDual))
            {
                var fbgDual = (Vector)Blackboard.Properties[AfgcInitProp.FeedbackPathReferenceGain.Dual].Value;
                var matlabFbgDual = matlabScriptReader.ReadArray("DFSInit.Afgc.FeedbackPathReferenceGain.Dual");

                if (matlabFbgDual.Length == fbgDual.Length)
                {
                    Blackboard.Properties[AfgcInitProp.FeedbackPathReferenceGain.Dual].Value = (Vector)matlabFbgDual;
                }
            }

            Blackboard.Properties[AfgcInitProp.Various.BetaMin].Value =
                matlabScriptReader.Read("DFSInit.Afgc.BetaMin");
            // Runs after all properties are set: it first writes the data to the channel, then
            // saves it with the hearing instrument.
            Blackboard.Commands[DfsInitProp.DfsInitData.WriteDfsData].Invoke(channel);
            Blackboard.Commands[DfsInitProp.DfsInitData.SaveDfsData].Invoke(channel, hi);
        }
    }
}
