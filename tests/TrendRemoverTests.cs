using System;
using System.Collections.Generic;
using System.Linq;
using TALBEZA;
using Xunit;

namespace PelraDex.Tests
{
    public class TrendRemoverTests
    {
        [Theory]
        [InlineData(new double[0], new double[0])]
        [InlineData(new double[] { 5 }, new double[] { 0 })]
        [InlineData(new double[] { 1, 3, 5, 7 }, new double[] { 0, 0, 0, 0 })]
        [InlineData(new double[] { 0, 2, 0, 2 }, new double[] { -0.4, 1.2, -1.2, 0.4 })]
        public void RemoveTrend_SubtractsTheLeastSquaresLine(double[] data, double[] expected)
        {
            List<double> result = TrendRemover.RemoveTrend(data.ToList());

            Assert.Equal(expected.Length, result.Count);
            for (int i = 0; i < expected.Length; i++)
                Assert.Equal(expected[i], result[i], 9);
        }

        /// <summary>
        /// One pulse every 90 samples: a 12-sample upstroke of 3 mmHg, then an exponential decay,
        /// delayed by the given number of samples and riding on a cuff pressure falling 0.08 mmHg per sample.
        /// </summary>
        private static List<double> DriftingPulses(int delay)
        {
            return Enumerable.Range(0, 1000).Select(i =>
            {
                int t = ((i - delay) % 90 + 90) % 90;
                double pulse = t < 12 ? 1.5 * (1 - Math.Cos(Math.PI * t / 12)) : 3 * Math.Exp(-(t - 12) / 25.0);
                return 150 - 0.08 * i + pulse;
            }).ToList();
        }

        [Fact]
        public void DetrendedPulses_GiveGetMinMedianDelaysTheirBuiltInDelays()
        {
            List<double> arm = DriftingPulses(0), left = DriftingPulses(12), right = DriftingPulses(15);

            PWVMath.MedianResults result = PWVMath.GetMinMedianDelays(
                TrendRemover.RemoveTrend(arm).ToArray(), TrendRemover.RemoveTrend(left).ToArray(), TrendRemover.RemoveTrend(right).ToArray());

            // MinMedianDelay is the left median (the smaller one); OneOverMeanMedianDelay is 2 / (left + right).
            Assert.Equal(12, result.MinMedianDelay, 2);
            Assert.Equal(15, 2 / result.OneOverMeanMedianDelay - result.MinMedianDelay, 2);
            // Without the detrending the drift hides the pulses' turning points.
            Assert.ThrowsAny<Exception>(() => PWVMath.GetMinMedianDelays(arm.ToArray(), left.ToArray(), right.ToArray()));
        }
    }
}
