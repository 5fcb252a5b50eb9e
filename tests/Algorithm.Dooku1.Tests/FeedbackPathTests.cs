using System;
using System.Linq;
using CyveZo.Algorithm.Palpatine6;
using MathNet.Numerics.LinearAlgebra;
using Xunit;

namespace Algorithm.Dooku1.Tests
{
    public class FeedbackPathTests
    {
        [Fact]
        public void FeedbackPathExtractedFromMlsRecording()
        {
            const int n = 255;
            var feedbackPath = new FeedbackPath(n);

            // A recording of a single click gives the excitation back, time reversed and scaled by 1/n.
            var click = new Vector(n);
            click[0] = 1;
            var reversed = feedbackPath.ExtractResponse(click, 1, 1.0);
            var excitation = Enumerable.Range(0, n).Select(k => Math.Round(n * reversed[(n - k) % n])).ToArray();

            // The device's path: gain 0.3 after 7 samples; four segments are summed.
            var recording = new Vector(Enumerable.Range(0, n).Select(m => 4 * 0.3 * excitation[(m - 7 + n) % n]).ToArray());
            var response = feedbackPath.ExtractResponse(recording, 4, 1.0);

            Assert.Equal(7, Matlab.maxi(response));
            Assert.Equal(0.3, response[7], 2);
        }
    }
}
