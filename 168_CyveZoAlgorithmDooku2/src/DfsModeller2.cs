using MathNet.Numerics.LinearAlgebra;

namespace CyveZo.Algorithm.Dooku2
{
    /// <summary>
    /// The DFS feedback-path modeller of Dooku2: the Dooku3 modeller, handing its filters,
    /// channel evaluations and failures back as the Dooku2 types.
    /// </summary>
    public class DfsModeller2 : Dooku3.DfsModeller2
    {
        public void fit_afx_2chff(Vector init_resp_front, Vector init_resp_rear, int Nc, int Nb, int Na,
            int a_scale, int out_scale, double c_scale, out FixedFeedbackCorrectionFilter fixed_fbc_filter, out int[] bulkDelays)
        {
            try
            {
                fit_afx_2chff(init_resp_front, init_resp_rear, Nc, Nb, Na, a_scale, out_scale, c_scale, out Dooku3.FixedFeedbackCorrectionFilter filter, out bulkDelays);
                fixed_fbc_filter = Convert(filter);
            }
            catch (Dooku3.DfsModellerException e)
            {
                throw Convert(e);
            }
        }

        public void fit_afx_2chff_mie(Vector init_resp_mie, int Nb, int Na, int a_scale, int out_scale,
            out FixedFeedbackCorrectionFilter fixed_fbc_filter, out int[] bulkDelays)
        {
            try
            {
                fit_afx_2chff_mie(init_resp_mie, Nb, Na, a_scale, out_scale, out Dooku3.FixedFeedbackCorrectionFilter filter, out bulkDelays);
                fixed_fbc_filter = Convert(filter);
            }
            catch (Dooku3.DfsModellerException e)
            {
                throw Convert(e);
            }
        }

        public new ChannelEvaluation EvaluateImpulseResponses(Vector initialization_impulse_response, Vector modeled_impulse_response, ref Vector f, ref Vector wf)
        {
            var evaluation = base.EvaluateImpulseResponses(initialization_impulse_response, modeled_impulse_response, ref f, ref wf);
            return new ChannelEvaluation
            {
                MaximumStableGainVector = evaluation.MaximumStableGainVector,
                AddedStableGainVector = evaluation.AddedStableGainVector,
                BaselineMaximumStableGainVector = evaluation.BaselineMaximumStableGainVector,
                ModeledResponseInDb = evaluation.ModeledResponseInDb
            };
        }

        private static FixedFeedbackCorrectionFilter Convert(Dooku3.FixedFeedbackCorrectionFilter filter)
        {
            return new FixedFeedbackCorrectionFilter
            {
                OutScale = filter.OutScale,
                A = filter.A,
                AScale = filter.AScale,
                B = filter.B,
                BScale = filter.BScale,
                C = filter.C,
                CScale = filter.CScale,
                AMie = filter.AMie,
                AScaleMie = filter.AScaleMie,
                BMie = filter.BMie,
                BScaleMie = filter.BScaleMie
            };
        }

        // A math failure is a computation error here; every other failure of the fit is a modeller error.
        private static DfsModellerException Convert(Dooku3.DfsModellerException e)
        {
            var code = e.Data["StatusCode"] is Dooku3.DfsInitErrorCode.DFSInitMathError
                ? DfsInitErrorCode.ComputationError
                : DfsInitErrorCode.ModellerError;
            return new DfsModellerException(code, e.Message, e);
        }
    }
}
