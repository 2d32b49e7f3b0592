using System;
using System.Linq;
using FENLENEX;
using TALBEZA;
using Xunit;

namespace PelraDex.Tests
{
    public class FenlenexTests
    {
        // A beat every 100 samples: a straight upstroke of 10 samples from the foot, then a slow decay.
        internal static double[] PulseTrain(int lag, int length = 1200) =>
            Enumerable.Range(0, length).Select(n =>
            {
                // C# % keeps the sign of n - lag, so adding 100 brings samples before the first
                // foot into 0..99. For n 5 and lag 20, -15 becomes 85.
                int phase = ((n - lag) % 100 + 100) % 100;
                // Feet fall at lag plus multiples of 100. The wave reaches 0.9 at phase 9 and
                // decays from 1 at phase 10.
                return phase < 10 ? phase / 10.0 : Math.Exp(-(phase - 10) / 30.0);
            }).ToArray();

        [Fact]
        public void MinMedianDelaysAreTheLegLags()
        {
            var result = PWVMath.GetMinMedianDelays(PulseTrain(0), PulseTrain(20), PulseTrain(23));

            Assert.Equal(20, result.MinMedianDelay, 1);
            // The legs lag 20 and 23 samples; their mean of 21.5 gives 1/21.5 = 2/43.
            Assert.Equal(2.0 / 43, result.OneOverMeanMedianDelay, 3);
        }

        [Fact]
        public void FeetComeBackAtTheirSamples()
        {
            double[] feet = PWVMath.ExtrapolateDiffsAtLocalMin(PulseTrain(0));

            Assert.NotEmpty(feet);
            Assert.All(feet, foot => Assert.Equal(0, foot % 100, 6));
        }

        [Fact]
        public void LegsFiveSamplesApartAreRejected()
        {
            // Legs 3 samples apart pass in the test above; 5 apart throw.
            Assert.Throws<Exceptions.LeftRightLegDifferenceTooGreatException>(
                () => PWVMath.GetMinMedianDelays(PulseTrain(0), PulseTrain(20), PulseTrain(25)));
        }

        [Fact]
        public void FenleNexUsesBothMediansAndSetsTheHeight()
        {
            var medians = new PWVMath.MedianResults(20, 30);

            double value = PWVMath.GetFenleNex(medians, 170);

            Assert.Equal(170, medians.PatientHeight);
            // 0.04 is 1 over the mean of the medians 20 and 30, that is 1/25.
            Assert.Equal(13.2083 - 147.8128 * 0.04 + 1.3335 * 0.04 * 170 - 0.0779 * 170, value, 9);
        }

        [Fact]
        public void BaPwvIsHeightTermOverDelay()
        {
            // The height term for 170 is thus 115.18, over a delay of 10.
            Assert.Equal(11.518, PWVMath.GetbaPWV(10, 170), 9);
        }

        [Theory]
        [InlineData(null, double.NaN)]
        [InlineData(5.0, 19.99)]
        [InlineData(16.5, 100.01)]
        public void ArterialAgeOutsideTheCurveIsASentinel(double? cfPwv, double expected)
        {
            Assert.Equal(expected, PWVMath.GetArterialAge(cfPwv));
        }

        [Fact]
        public void ArterialAgeSolvesTheCurve()
        {
            double age = PWVMath.GetArterialAge(10);

            Assert.InRange(age, 19.99, 100.01);
            Assert.Equal(10, 0.00119643 * age * age - 0.01678571 * age + 5.73258929, 9);
        }

        [Fact]
        public void DiffMedianAndSDevComputeAndRefuseShortInput()
        {
            Assert.Equal(new double[] { 0, 3, 2 }, new double[] { 1, 4, 6 }.Diff());
            // An even count averages the middle two after sorting: 2 and 3 give 2.5.
            Assert.Equal(2.5, new[] { 10, 1, 3, 2 }.Median());
            Assert.Equal(3, new[] { 5, 1, 3 }.Median());
            // The squared deviations sum to 32 and are divided by n - 1 = 7.
            Assert.Equal(Math.Sqrt(32.0 / 7), new double[] { 2, 4, 4, 4, 5, 5, 7, 9 }.SDev(), 12);

            // Assert.Throws matches the exact type, so these throw Exception itself. Diff and
            // Median need two values, SDev three.
            Assert.Throws<Exception>(() => ((double[])null).Diff());
            Assert.Throws<Exception>(() => new double[] { 1 }.Diff());
            Assert.Throws<Exception>(() => ((int[])null).Median());
            Assert.Throws<Exception>(() => new[] { 1 }.Median());
            Assert.Throws<Exception>(() => ((double[])null).SDev());
            Assert.Throws<Exception>(() => new double[] { 1, 2 }.SDev());
        }
    }
}
