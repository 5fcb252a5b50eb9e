/*
 * Loads DFS initialisation values from a MATLAB-style script file and writes them to the device.
 * It reads the DFS type, sample rate and bandwidth, and checks the sample rate against the device.
 * It then fills a DfsCalibration and a FixedFeedbackCorrectionFilter from named fields. The C
 * coefficients, rear gain curve, rear initial response and dual reference gain are read only for
 * the TypeOmniAndDual type. The results are stored in blackboard properties, and then the DFS
 * layout item is filled from them and saved through SaveDfsData.
 */
using System;
using MathNet.Numerics;
using MathNet.Numerics.LinearAlgebra;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Numeric;
using CyveZo.Ratatosk.Product;
using Vector = MathNet.Numerics.LinearAlgebra.Vector;
namespace CyveZo.Algorithm.Dooku1 {
    [Property("InternalDfsInitialization.LoggingEnabled", typeof(bool),  IsVisibleOn = "*", FromConfiguration = true, DefaultValue = false)] 
    [Property("InternalDfsInitialization.LogFileName", typeof(string),  IsVisibleOn = "*", FromConfiguration = true, DefaultValue = "")]
    [Property("InternalDfsInitialization.LogFullFileName", typeof(string),  IsVisibleOn = "*", DefaultValue="")]
    public class InternalDfsInitialization : BlackboardComponent {
        public void FakeInit(Channel channel, HearingInstrument hi, string dfsLogFileName)
        {
            var fixedFbcFilterProp = new FixedFeedbackCorrectionFilter();

            
            //Read internal DFS import file
             var internalInitIn = new MatlabScriptReader(dfsLogFileName);

            string dfsTypeString;             
            internalInitIn.Read("DFSInit.DFSType", out dfsTypeString);
            var sampleRate = (int) internalInitIn.Read("DFSInit.Samplerate");
            // The sample rate is checked before anything is stored, so a mismatch leaves the
            // blackboard unchanged.
            if (Blackboard.Properties.GetSampleRate() != sampleRate)
            {
                throw new ArgumentException("The sample rate does not match the device");
            }
                
               var bw = internalInitIn.Read("DFSInit.Bandwidth");
            
            // Mode is TypeOmni only when the file's type string equals that enum name exactly; any
            // other string gives TypeOmniAndDual.
            var dialogDfsCalibration = new DfsCalibration
            {
                SampleRate = sampleRate,
                Bandwidth = (int) bw,
                Mode = dfsTypeString == DfsInitProp.DfsType.TypeOmni.ToString()
                    ? DfsInitProp.DfsType.TypeOmni
                    : DfsInitProp.DfsType.TypeOmniAndDual
            };
            
            // The filter coefficients are set on the filter property and copied into the
            // calibration, so both hold the same arrays.
            fixedFbcFilterProp.A = internalInitIn.ReadArray("DFSInit.fixed_fbc_filter.a");
            fixedFbcFilterProp.B = internalInitIn.ReadArray("DFSInit.fixed_fbc_filter.b");
            dialogDfsCalibration.CoefficientsA = fixedFbcFilterProp.A;
            dialogDfsCalibration.CoefficientsB = fixedFbcFilterProp.B;
            
            var msgDfsOffFront = internalInitIn.ReadArray("DFSInit.front.msg_dfs_off");
            // Builds the x axis of the gain curve: N points 0..N-1, divided by N and scaled by
            // sampleRate/2. For N = 4 and a sample rate of 16000 this gives 0, 2000, 4000 and
            // 6000, stopping one step below half the sample rate.
            var x = Matlab.linspace(0, msgDfsOffFront.Length - 1, msgDfsOffFront.Length) / (double)msgDfsOffFront.Length* sampleRate / 2d;
            var curveX = x;
            var curveY = msgDfsOffFront;
            dialogDfsCalibration.MaximumStableGainOmni = CurveHelper.CreateCurve(curveX, curveY);

            var bulkdelaysIn = internalInitIn.ReadArray("DFSInit.bulkdelays");
            dialogDfsCalibration.BulkDelays = bulkdelaysIn;

            
            // Stored immediately, so if a later read fails, this property has already been
            // replaced.
            Blackboard.Properties.SetInitRespFront(internalInitIn.ReadArray("DFSInit.init_resp_front"));

            fixedFbcFilterProp.AScale = internalInitIn.Read("DFSInit.fixed_fbc_filter.a_scale");
            fixedFbcFilterProp.BScale = internalInitIn.Read("DFSInit.fixed_fbc_filter.b_scale");
            fixedFbcFilterProp.OutScale = internalInitIn.Read("DFSInit.fixed_fbc_filter.out_scale");

            dialogDfsCalibration.ScaleA = fixedFbcFilterProp.AScale;
            dialogDfsCalibration.ScaleB = fixedFbcFilterProp.BScale;
            dialogDfsCalibration.ScaleOut = fixedFbcFilterProp.OutScale;

            // The dual-only fields are read only when the type string is exactly TypeOmniAndDual.
            if (dfsTypeString == DfsInitProp.DfsType.TypeOmniAndDual.ToString()) {
                fixedFbcFilterProp.C = internalInitIn.ReadArray("DFSInit.fixed_fbc_filter.c");
                dialogDfsCalibration.CoefficientsC = fixedFbcFilterProp.C;

                var msgDfsOffRear = internalInitIn.ReadArray("DFSInit.rear.msg_dfs_off");
                // The dual curve takes Matlab.min of the rear and front arrays and reuses the
                // front curve's x axis.
                var minMsgDfsOff = Matlab.min(msgDfsOffRear, msgDfsOffFront);
                curveY = minMsgDfsOff;
                dialogDfsCalibration.MaximumStableGainDual = CurveHelper.CreateCurve(curveX, curveY);

                fixedFbcFilterProp.CScale = internalInitIn.Read("DFSInit.fixed_fbc_filter.c_scale");

                dialogDfsCalibration.ScaleC = fixedFbcFilterProp.CScale;

                Blackboard.Properties.SetInitRespRear(internalInitIn.ReadArray("DFSInit.init_resp_rear"));
            }

            // Stored after the optional C fields, so the property holds the complete filter.
            Blackboard.Properties.SetFixedFbcFilter(fixedFbcFilterProp);

            dialogDfsCalibration.FeedbackPathReferenceGainOmni = internalInitIn.ReadArray("DFSInit.Afgc.FeedbackPathReferenceGain.Omni");

            if (dfsTypeString == DfsInitProp.DfsType.TypeOmniAndDual.ToString()) {
                dialogDfsCalibration.FeedbackPathReferenceGainDual = internalInitIn.ReadArray("DFSInit.Afgc.FeedbackPathReferenceGain.Dual");
            }

            dialogDfsCalibration.BetaMin = internalInitIn.Read("DFSInit.Afgc.BetaMin");

            // Must come before the two commands, because CreateDfsInitLayoutItem copies this
            // property into the layout item and SaveDfsData then writes that item.
            Blackboard.Properties.SetDfsInitData(dialogDfsCalibration);

            Blackboard.Commands.CreateDfsInitLayoutItem();
            Blackboard.Commands.SaveDfsData(channel, hi);
        }
    }
}
