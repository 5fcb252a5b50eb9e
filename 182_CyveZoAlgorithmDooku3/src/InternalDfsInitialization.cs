/*
 * Builds a DFS calibration from the entries of a Matlab-script file and stores it in the
 * instrument. FakeInit reads the type, sample rate and bandwidth, then fills a DfsCalibration and
 * a FixedFeedbackCorrectionFilter side by side from the file's DFSInit entries. Rear and Mie data
 * are added only for the types that use them. The filter, initial responses and calibration are
 * then published to blackboard properties. Only after that does it run CreateDfsInitLayoutItem,
 * which copies the calibration from properties into the layout item, and SaveDfsData, which sends
 * it over the channel.
 */
using System;
using MathNet.Numerics.LinearAlgebra;
using CyveZo.Algorithm.Core.LinearAlgebra;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.NvramLayout;
using CyveZo.Ratatosk.Product;
using CyveZo.Ratatosk.Product.Specialized.LayoutItems;
using CyveZo.Ratatosk.Numeric;

namespace CyveZo.Algorithm.Dooku3
{
    /// <summary>
    /// Declares a logging switch and a log file name, both taken from configuration, and a full
    /// file name that defaults to empty.
    /// </summary>
    [Property("InternalDfsInitialization.LoggingEnabled", typeof(bool), IsVisibleOn = "*", FromConfiguration = true,
        DefaultValue = false)]
    [Property("InternalDfsInitialization.LogFileName", typeof(string), IsVisibleOn = "*", FromConfiguration = true,
        DefaultValue = "")]
    [Property("InternalDfsInitialization.LogFullFileName", typeof(string), DefaultValue = "", IsVisibleOn = "*")]
    public class InternalDfsInitialization : BlackboardComponent
    {
        /// <summary>
        /// An unknown type or a sample rate that differs from the device's throws ArgumentException
        /// before anything is stored. A file rejected on those grounds therefore leaves properties
        /// and the instrument unchanged.
        /// </summary>
        public void FakeInit(Channel channel, HearingInstrument hi, string dfsLogFileName)
        {
            FixedFeedbackCorrectionFilter fixedFeedbackCorrectionFilter = new FixedFeedbackCorrectionFilter();
            MatlabScriptReader matlabScriptReader = new MatlabScriptReader(dfsLogFileName);

            string dfsType;
            matlabScriptReader.Read("DFSInit.DFSType", out dfsType);
            // Enum.TryParse is case-sensitive here, so the type name in the file must match a
            // DfsType member exactly.
            if (!Enum.TryParse(dfsType, out DfsType type))
            {
                throw new ArgumentException("The DFS Init Type is not in known '" + dfsType + "'");
            }

            // The cast truncates toward zero, e.g. 15999.7 becomes 15999, which would then fail
            // the device check below.
            int samplerate = (int) matlabScriptReader.Read("DFSInit.Samplerate");

            if (Blackboard.Properties.GetSampleRate() != samplerate)
            {
                throw new ArgumentException("The sample rate does not match the device");
            }

            double bandwidth = matlabScriptReader.Read("DFSInit.Bandwidth");

            var dfsCalibration = new DfsCalibration
            {
                SampleRate = samplerate,
                Bandwidth = (int) bandwidth,
                Mode = type
            };

            // Each coefficient set and scale is stored both on the filter, which is published
            // whole later, and on the calibration.
            fixedFeedbackCorrectionFilter.A = matlabScriptReader.ReadArray("DFSInit.fixed_fbc_filter.a");
            fixedFeedbackCorrectionFilter.B = matlabScriptReader.ReadArray("DFSInit.fixed_fbc_filter.b");
            dfsCalibration.CoefficientsA = fixedFeedbackCorrectionFilter.A;
            dfsCalibration.CoefficientsB = fixedFeedbackCorrectionFilter.B;

            var msgDfsOff = matlabScriptReader.ReadArray("DFSInit.front.msg_dfs_off");
            // Maps each index of the front array onto a frequency axis that stops below half the
            // sample rate. With 4 points at 16000 Hz, index 3 becomes 3 / 4 * 16000 / 2 = 6000.
            // The dual and Mie curves reuse this axis.
            var linspace = Matlab.linspace(0, msgDfsOff.Length - 1, msgDfsOff.Length) / msgDfsOff.Length * samplerate / 2;
            dfsCalibration.MaximumStableGainOmni = CurveHelper.CreateCurve(linspace, msgDfsOff);

            var delays = matlabScriptReader.ReadArray("DFSInit.bulkdelays");
            dfsCalibration.BulkDelays = delays;
            // The front initial response goes only to properties and is not part of the
            // calibration.
            Blackboard.Properties.SetInitRespFront(matlabScriptReader.ReadArray("DFSInit.init_resp_front"));

            fixedFeedbackCorrectionFilter.AScale = matlabScriptReader.Read("DFSInit.fixed_fbc_filter.a_scale");
            fixedFeedbackCorrectionFilter.BScale = matlabScriptReader.Read("DFSInit.fixed_fbc_filter.b_scale");
            fixedFeedbackCorrectionFilter.OutScale = matlabScriptReader.Read("DFSInit.fixed_fbc_filter.out_scale");
            dfsCalibration.ScaleA = fixedFeedbackCorrectionFilter.AScale;
            dfsCalibration.ScaleB = fixedFeedbackCorrectionFilter.BScale;
            dfsCalibration.ScaleOut = fixedFeedbackCorrectionFilter.OutScale;

            // The dual types read the rear-microphone data; the one with Mie additionally reads the Mie data.
            // Any other type gets zeroed directional gains.
            switch (type)
            {
                // TypeOmniAndDualAndTriple runs its Mie-only block, then continues into the dual
                // reads it shares with TypeOmniAndDual.
                case DfsType.TypeOmniAndDual:
                case DfsType.TypeOmniAndDualAndTriple:
                    if (type == DfsType.TypeOmniAndDualAndTriple)
                    {
                        var msgDfsOffMie = matlabScriptReader.ReadArray("DFSInit.mie.msg_dfs_off");
                        dfsCalibration.MaximumStableGainMie = CurveHelper.CreateCurve(linspace, msgDfsOffMie);
                        fixedFeedbackCorrectionFilter.AMie =
                            matlabScriptReader.ReadArray("DFSInit.fixed_fbc_filter.a_mie");
                        fixedFeedbackCorrectionFilter.BMie =
                            matlabScriptReader.ReadArray("DFSInit.fixed_fbc_filter.b_mie");
                        fixedFeedbackCorrectionFilter.AScaleMie =
                            matlabScriptReader.Read("DFSInit.fixed_fbc_filter.a_scale_mie");
                        fixedFeedbackCorrectionFilter.BScaleMie =
                            matlabScriptReader.Read("DFSInit.fixed_fbc_filter.b_scale_mie");
                        dfsCalibration.ScaleAMie = fixedFeedbackCorrectionFilter.AScaleMie;
                        dfsCalibration.ScaleBMie = fixedFeedbackCorrectionFilter.BScaleMie;
                        dfsCalibration.CoefficientsAMie = fixedFeedbackCorrectionFilter.AMie;
                        dfsCalibration.CoefficientsBMie = fixedFeedbackCorrectionFilter.BMie;
                        dfsCalibration.DirGainMie = matlabScriptReader.ReadMatrix("DFSInit.Afgc.DirGainMie");
                        dfsCalibration.DirGainScaleMie = (int) matlabScriptReader.Read("DFSInit.Afgc.DirGainScaleMie");
                    }

                    fixedFeedbackCorrectionFilter.C = matlabScriptReader.ReadArray("DFSInit.fixed_fbc_filter.c");
                    dfsCalibration.CoefficientsC = fixedFeedbackCorrectionFilter.C;
                    fixedFeedbackCorrectionFilter.CScale = matlabScriptReader.Read("DFSInit.fixed_fbc_filter.c_scale");
                    dfsCalibration.ScaleC = fixedFeedbackCorrectionFilter.CScale;
                    Blackboard.Properties.SetInitRespRear(matlabScriptReader.ReadArray("DFSInit.init_resp_rear"));
                    var msgDfsOffDual = matlabScriptReader.ReadArray("DFSInit.dual.msg_dfs_off");
                    dfsCalibration.MaximumStableGainDual = CurveHelper.CreateCurve(linspace, msgDfsOffDual);
                    dfsCalibration.DirGainBte = matlabScriptReader.ReadMatrix("DFSInit.Afgc.DirGainBte");
                    // A 10-row matrix gives true and an 8-row matrix false; the layout item's
                    // DirGainBte property also picks its conversion by row count.
                    dfsCalibration.DnnDetectedPackAfgcDirGains = dfsCalibration.DirGainBte.RowCount != 8;
                    dfsCalibration.DirGainScaleBte = (int) matlabScriptReader.Read("DFSInit.Afgc.DirGainScaleBte");
                    break;
                default:
                    // Without dual data the matrices are zero-filled with 17 columns. The BTE
                    // matrix has 10 rows when a deep neural network is reported available and 8
                    // otherwise, and the flag below follows that choice.
                    var dirGainRows = Blackboard.Properties.GetDeepNeuralNetworkAvailable() ? 10 : 8;
                    dfsCalibration.DirGainBte = Matrix.Zeros(dirGainRows, 17);
                    dfsCalibration.DnnDetectedPackAfgcDirGains = dfsCalibration.DirGainBte.RowCount != 8;
                    dfsCalibration.DirGainMie = Matrix.Zeros(8, 17);
                    dfsCalibration.DirGainScaleBte = 0;
                    dfsCalibration.DirGainScaleMie = 0;
                    break;
            }

            // Published only once every filter field read for this type has been filled.
            Blackboard.Properties.SetFixedFbcFilter(fixedFeedbackCorrectionFilter);
            // Read for every type, so the file must hold this entry even when it has no dual data.
            dfsCalibration.BetaMinBte = matlabScriptReader.Read("DFSInit.Afgc.BetaMin");

            // Must come before CreateDfsInitLayoutItem, which copies the calibration from
            // properties into the layout item; SaveDfsData then sends that item.
            Blackboard.Properties.SetDfsInitData(dfsCalibration);
            Blackboard.Commands.CreateDfsInitLayoutItem();
            Blackboard.Commands.SaveDfsData(channel, hi);
        }
    }
}
