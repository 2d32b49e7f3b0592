/*
 * Finds alternating troughs and peaks in sampled signals and draws a tangent at the steepest step
 * of each trough-to-peak rise. Where that tangent meets a chosen level becomes a crossing time,
 * given as a fractional sample index. The delay methods run this on the arm signal and both leg
 * signals, pair each arm crossing with the next later leg crossing, and reduce the left and right
 * delays to medians or averages. MedianResults carries the two medians into GetFenleNex, which
 * stores the height on it first. The rest are fixed-coefficient formulas and extension helpers for
 * differencing, median and standard deviation.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace TALBEZA
{
    /// <summary>
    /// Extremes keeps detection order; Minimums and Maximums build a new filtered list on every
    /// access.
    /// </summary>
    public class ExtremesResult
    {
        public List<Extreme> Extremes { get; set; } = new List<Extreme>();
        public List<Extreme> Minimums => Extremes.Where(e => e.Type == ExtremeType.Min).ToList();
        public List<Extreme> Maximums => Extremes.Where(e => e.Type == ExtremeType.Max).ToList();
    }

    public class Extreme
    {
        public int Index { get; set; }
        public double Value { get; set; }
        public ExtremeType Type { get; set; }
    }

    public enum ExtremeType
    {
        Min,
        Max
    }

    public static class Extensions
    {
        /// <summary>
        /// Returns as many values as the input: 0 first, then each value minus its predecessor, so
        /// [1, 4, 6] gives [0, 3, 2]. Throws for fewer than two values.
        /// </summary>
        public static IEnumerable<double> Diff(this IEnumerable<double> data)
        {
            if (data == null)
                throw new Exception("The enumerable cannot be null.");
            if (data.Count() < 2)
                throw new Exception("The count must be greater than 2 to diff.");

            List<double> values = data.ToList();
            return values.Select((e, i) => i == 0 ? 0 : e - values[i-1]);
        }

        /// <summary>
        /// Example: data [5, 1, 7] with filter [4, 6] keeps 5 (5 ≥ 4, position moves to 1), drops 1
        /// (1 &lt; 6) and keeps 7 (7 ≥ 6), giving [5, 7].
        /// </summary>
        public static IEnumerable<double> CheckGreaterThan(this IEnumerable<double> data, IEnumerable<double> filterArray)
        {
            int i = 0;
            // Keeps an element only while it is at least the filter element at the same running
            // position. That position advances only on a kept element, and once it reaches the
            // filter's length nothing more is kept. The result is taken at once, so the running
            // position is used only once.
            return data.Where(e => i >= filterArray.Count() ? false : (e>=filterArray.ToArray()[i] ? (i++) + 1== i : false)).ToList();
        }

        /// <summary>
        /// Sample standard deviation, dividing the summed squared deviations by count minus one;
        /// throws unless at least three values are given.
        /// </summary>
        public static double SDev(this IEnumerable<double> Data)
        {
            if (Data == null)
                throw new Exception("The enumerable cannot be null.");
            if (Data.Count() <= 2)
                throw new Exception("The count must be greater or equal than 2 to get sdev.");

            double AverageValue = Data.Average();
            return Math.Sqrt((Data.Select(e => (e - AverageValue) * (e - AverageValue)).Sum()) / (Data.Count()-1));
        }

        /// <summary>
        /// Sorts with the default ordering and converts the middle element, or the mean of the two
        /// middle elements, to double: [4, 1, 3, 2] sorts to 1, 2, 3, 4 and gives (2 + 3) / 2 =
        /// 2.5. Needs at least two values, and T must be convertible to double.
        /// </summary>
        public static double Median<T>(this IEnumerable<T> source)
        {
            if (source == null)
                throw new Exception("The enumerable cannot be null.");

            int Count = source.Count();
            if(Count <2)
                throw new Exception("The count must be greater than 2 to get median.");

            source = source.OrderBy(n => n);

            int MiddleIndex = Count / 2;
            return (Count % 2 == 0) ? (Convert.ToDouble(source.ElementAt(MiddleIndex - 1)) + Convert.ToDouble(source.ElementAt(MiddleIndex))) / 2.0 
                : Convert.ToDouble(source.ElementAt(MiddleIndex));
        }
    }
    
    /// <summary>
    /// A general tool for analysis of temporal sensorgrams.
    /// Works on data of any size and for any profile
    /// Peaks are captured and rejected as candidates iteratively, starting with the pairing requiring the largest change in signal then ending with the smallest
    /// </summary>
    public static class PWVMath
    {
        /// <summary>
        /// Scans once, tracking the running maximum and minimum with their positions. A peak or
        /// trough is confirmed when the current sample is more than delta past it and the lookAhead
        /// samples from the current one stay strictly on the other side of it. Confirming one type
        /// resets the trackers, so the other type must come next. Returns null when lookAhead is
        /// below 1.
        /// </summary>
        public static ExtremesResult DetectExtremes(double[] data, double delta = 0, int lookAhead = 200)
        {
            ExtremesResult result = new ExtremesResult();

            double minValue = double.MaxValue;
            double maxValue = double.MinValue;

            int minPos = -1;
            int maxPos = -1;

            List<bool> isMaximum = new List<bool>();

            if (lookAhead < 1)
                return null;

            for (int i = 0; i < data.Length; ++i)
            {
                double thisValue = data[i];
                if (thisValue > maxValue)
                {
                    maxValue = thisValue;
                    maxPos = i;
                }

                if (thisValue < minValue)
                {
                    minValue = thisValue;
                    minPos = i;
                }

                if ((thisValue < (maxValue - delta)) && (!maxValue.Equals(double.PositiveInfinity)))
                {
                    // A pending peak whose window would pass the end stops the whole scan, so
                    // nothing after that sample is reported.
                    if (i + lookAhead > data.Length)
                        break;

                    if ((data.Skip(i).Take(lookAhead).Max() < maxValue))
                    {
                        Extreme extreme = new Extreme
                        {
                            Index = maxPos,
                            Value = maxValue,
                            Type = ExtremeType.Max
                        };
                        result.Extremes.Add(extreme);
                        isMaximum.Add(true);
                        minValue = data[i];
                        minPos = i;

                        // Positive infinity blocks peak confirmation until a trough resets it,
                        // while the minimum tracker restarts from the next sample because any
                        // value is below infinity.
                        maxValue = float.PositiveInfinity;
                        minValue = float.PositiveInfinity;

                        continue;
                    }
                }

                // Trough confirmation has no end-of-data check; near the end Take just yields a
                // shorter window.
                if ((thisValue > (minValue + delta)) && (!minValue.Equals(double.NegativeInfinity)) && (data.Skip(i).Take(lookAhead).Min() > minValue))
                {
                    Extreme extreme = new Extreme
                    {
                        Index = minPos,
                        Value = minValue,
                        Type = ExtremeType.Min
                    };
                    result.Extremes.Add(extreme);
                    isMaximum.Add(false);
                    maxValue = data[i];
                    maxPos = i;

                    // Mirrors the peak case: trough confirmation stays blocked and the maximum
                    // tracker restarts with the next sample.
                    maxValue = float.NegativeInfinity;
                    minValue = float.NegativeInfinity;
                }
            }

            // Drops the earliest detected extreme, since the first one of the recorded type is
            // also the first one added.
            if(isMaximum.Any())
            {
                if (isMaximum.First())
                    result.Extremes.Remove(result.Extremes.First(e => e.Type == ExtremeType.Max));
                else
                    result.Extremes.Remove(result.Extremes.First(e => e.Type == ExtremeType.Min));
            }
            return result;

        }

        /// <summary>
        /// Finds extremes on the reversed signal, so confirmation looks backwards in time, then
        /// maps the indices back. For each trough paired with the following peak, it takes the
        /// samples between them and finds the largest one-step rise. It returns where the line
        /// through that step reaches AtY, as a fractional sample index.
        /// </summary>
        public static double[] ExtrapolateDiffsAtY(double[] data, double AtY)
        {
            ExtremesResult extrema = DetectExtremes(data.Reverse().ToArray(), 0, 40);
            // Reversed index j maps back to Length - 1 - j, so 10 in a 100-sample signal becomes
            // 89; reversing the list restores time order.
            extrema.Extremes.ForEach(e => e.Index = data.Length - 1 - e.Index);
            extrema.Extremes.Reverse();

            bool MinMaxSwapped = false;
            // If the first peak precedes the first trough, maxima are read one position ahead so
            // each trough pairs with the peak after it, leaving one fewer pair. First throws if
            // either list is empty.
            if (extrema.Minimums.First().Index > extrema.Maximums.First().Index)
            {
                MinMaxSwapped = true;
            }
            int Count = Math.Min(extrema.Minimums.Count(), (MinMaxSwapped ? extrema.Maximums.Count() - 1 : extrema.Maximums.Count()));
            List<double> Crossings = new List<double>();
            for (int i = 0; i < Count; i++)
            {
                int min = extrema.Minimums.ElementAt(i).Index;
                int upstrokeLength = (MinMaxSwapped ? extrema.Maximums.ElementAt(i + 1).Index : extrema.Maximums.ElementAt(i).Index) - min;
                // The rise runs from the trough up to, but not including, the paired peak; it
                // needs at least two samples or Diff throws.
                List<double> upstroke = data.Skip(extrema.Minimums[i].Index).Take(upstrokeLength).ToList();

                // Gradients[k] is upstroke[k] - upstroke[k-1], so the chosen point is the end
                // sample of the steepest step; ties resolve to the earliest.
                List<double> Gradients = upstroke.Diff().ToList();

                // get max gradient
                double MaxGradient = Gradients.Max();

                // get x of max gradient
                int MaxGradientX = Gradients.IndexOf(MaxGradient) + min;

                // get y of max gradient
                double MaxGradientY = upstroke[Gradients.IndexOf(MaxGradient)];

                // The line through the steepest point has slope MaxGradient per sample and intercept c.
                // Solving it for AtY gives the fractional sample index where the tangent reaches
                // that level.
                double c = MaxGradientY - (MaxGradient * MaxGradientX);
                // Example: gradient 2 at x = 50, y = 10 gives c = -90, so AtY = 0 is crossed at
                // 45.
                double Crossing = (AtY - c) / MaxGradient;

                Crossings.Add(Crossing);
            }
            
            return Crossings.ToArray();
        }

        /// <summary>
        /// Uses the same pairing and tangent as ExtrapolateDiffsAtY, but each tangent is
        /// intersected with its own trough's value rather than a fixed level.
        /// </summary>
        public static double[] ExtrapolateDiffsAtLocalMin(double[] data)
        {
            ExtremesResult extrema = DetectExtremes(data.Reverse().ToArray(), 0, 40);
            extrema.Extremes.ForEach(e => e.Index = data.Length - 1 - e.Index);
            extrema.Extremes.Reverse();

            bool MinMaxSwapped = false;
            if (extrema.Minimums.First().Index > extrema.Maximums.First().Index)
            {
                MinMaxSwapped = true;
            }

            int Count = Math.Min(extrema.Minimums.Count(), (MinMaxSwapped ? extrema.Maximums.Count() - 1 : extrema.Maximums.Count()));
            List<double> Crossings = new List<double>();
            for (int i = 0; i < Count; i++)
            {
                int min = extrema.Minimums.ElementAt(i).Index;
                int upstrokeLength = (MinMaxSwapped ? extrema.Maximums.ElementAt(i+1).Index : extrema.Maximums.ElementAt(i).Index) - min;
                List<double> upstroke = data.Skip(extrema.Minimums[i].Index).Take(upstrokeLength).ToList();

                List<double> Gradients = upstroke.Diff().ToList();

                // get max gradient
                double MaxGradient = Gradients.Max();

                // get x of max gradient
                int MaxGradientX = Gradients.IndexOf(MaxGradient) + min;

                // get y of max gradient
                double MaxGradientY = upstroke[Gradients.IndexOf(MaxGradient)];
                double minValue = data.ElementAt(extrema.Minimums[i].Index); 
                double c = MaxGradientY - (MaxGradient * MaxGradientX);
                // Example: trough value 4, gradient 2 and c = -90 give (4 + 90) / 2 = 47.
                double Crossing = (minValue - c) / MaxGradient;

                Crossings.Add(Crossing);
            }
            return Crossings.ToArray();
        }

        /// <summary>
        /// Crossings are in fractional samples, so the delays and the limit of 5 are in samples
        /// too. Each arm crossing is paired with the first later crossing of each leg. A loop ends
        /// when no later leg crossing exists (First throws and the catch breaks) or once the last
        /// leg crossing has been used. Example: arm [10, 110] and left [30, 130] give left delays
        /// 20 and 20.
        /// </summary>
        public static MedianResults GetMinMedianDelays(double[] Arm, double[] LeftLeg, double[] RightLeg)
        {
            double[] ArmCrossing = ExtrapolateDiffsAtLocalMin(Arm);

            double[] LeftCrossing = ExtrapolateDiffsAtLocalMin(LeftLeg);

            double[] RightCrossing = ExtrapolateDiffsAtLocalMin(RightLeg);

            int Count = Math.Min(ArmCrossing.Count(), LeftCrossing.Count());
            List<double> LeftDelays = new List<double>();
            for(int i = 0; i < Count; i++)
            {
                try
                {
                    double LegCrossing = LeftCrossing.First(e => e > ArmCrossing[i]);
                    int LegCrossingIndex = LeftCrossing.ToList().IndexOf(LegCrossing);

                    LeftDelays.Add(LegCrossing - ArmCrossing[i]);

                    if (LegCrossingIndex == LeftCrossing.Count() - 1)
                        break;
                }
                catch
                {
                    break;
                }
            }

            int CountRight = Math.Min(ArmCrossing.Count(), RightCrossing.Count());
            List<double> RightDelays = new List<double>();
            for (int i = 0; i < CountRight; i++)
            {
                try
                {
                    RightDelays.Add(RightCrossing.First(e => e > ArmCrossing[i]) - ArmCrossing[i]);

                    // FindIndex repeats the search done by First to get the paired crossing's
                    // position.
                    int LegCrossingIndex = RightCrossing.ToList().FindIndex(e => e > ArmCrossing[i]);
                    if (LegCrossingIndex == RightCrossing.Count() - 1)
                        break;
                }
                catch
                {
                    break;
                }
            }
            // Median needs at least two delays per side or it throws.
            var LeftMedian = LeftDelays.Median();
            var RightMedian = RightDelays.Median();

            // Left and right medians 5 or more samples apart abort with the exception instead of
            // returning results.
            if (Math.Abs(LeftMedian - RightMedian) >= 5)
                throw new FENLENEX.Exceptions.LeftRightLegDifferenceTooGreatException();
            return new MedianResults(LeftMedian, RightMedian); 
        }
        /// <summary>
        /// Holds the two median delays in private properties; PatientHeight stays 0 until set,
        /// which makes HeightOverMeanMedianDelay 0.
        /// </summary>
        public class MedianResults
        {
            public MedianResults(double LeftMedianDelay, double RightMedianDelay)
            {
                this.LeftMedianDelay = LeftMedianDelay;
                this.RightMedianDelay = RightMedianDelay;
            }
            double LeftMedianDelay { get; set; }
            double RightMedianDelay { get; set; }
            public double PatientHeight { get; set; }
            public double MinMedianDelay
            {
                get
                {
                    return Math.Min(LeftMedianDelay, RightMedianDelay);
                }
            }
            /// <summary>
            /// Two over the sum is the reciprocal of the mean delay: medians 20 and 22 give 2 / 42
            /// ≈ 0.0476.
            /// </summary>
            public double OneOverMeanMedianDelay
            {
                get
                {
                    return 2.0 / (LeftMedianDelay + RightMedianDelay);
                }
            }
            public double HeightOverMeanMedianDelay
            {
                get
                {
                    return OneOverMeanMedianDelay * PatientHeight;
                }
            }
        }
        /// <summary>
        /// Uses the same pairing as GetMinMedianDelays, but with crossings at level 0, averages
        /// instead of medians and no left-right limit, and returns the smaller average. Average
        /// throws if a side has no delays.
        /// </summary>
        public static double GetAverageDelay(double[] Arm, double[] LeftLeg, double[] RightLeg)
        {
            double[] ArmCrossing = ExtrapolateDiffsAtY(Arm, 0);

            double[] LeftCrossing = ExtrapolateDiffsAtY(LeftLeg, 0);

            double[] RightCrossing = ExtrapolateDiffsAtY(RightLeg, 0);

            int Count = Math.Min(ArmCrossing.Count(), LeftCrossing.Count());
            List<double> LeftDelays = new List<double>();
            for (int i = 0; i < Count; i++)
            {
                try
                {
                    double LegCrossing = LeftCrossing.First(e => e > ArmCrossing[i]);
                    int LegCrossingIndex = LeftCrossing.ToList().IndexOf(LegCrossing);

                    LeftDelays.Add(LegCrossing - ArmCrossing[i]);

                    if (LegCrossingIndex == LeftCrossing.Count() - 1)
                        break;
                }
                catch
                {
                    break;
                }
            }

            int CountRight = Math.Min(ArmCrossing.Count(), RightCrossing.Count());
            List<double> RightDelays = new List<double>();
            for (int i = 0; i < CountRight; i++)
            {
                try
                {
                    RightDelays.Add(RightCrossing.First(e => e > ArmCrossing[i]) - ArmCrossing[i]);

                    int LegCrossingIndex = RightCrossing.ToList().FindIndex(e => e > ArmCrossing[i]);
                    if (LegCrossingIndex == RightCrossing.Count() - 1)
                        break;
                }
                catch
                {
                    break;
                }
            }

            var LeftAvg = LeftDelays.Average();
            var RightAvg = RightDelays.Average();
             
            return Math.Min(LeftAvg, RightAvg);
        }

        /// <summary>
        /// Linear score: the constant minus a delay term plus age, height and PWVDistance terms,
        /// each a fixed coefficient times its input.
        /// </summary>
        public static double GetFenleNex_old(double Delay, double Age, double Height, double PWVDistance)
        {
            double constant = 2.49216777025;
            double gradient = 0.430067447742;
            double Age_g = 0.0128438862424;
            double HeightGradient = 0.0297063263798;
            double PWVGradient = 0.00756355166691;

            double Garridor = constant;

            double DelayPart = gradient * Delay;
            double AgePart = Age_g * Age;
            double Heightpart = HeightGradient * Height;
            double PWVPart = PWVGradient * PWVDistance;

            Garridor = Garridor - DelayPart + AgePart + Heightpart + PWVPart;
            return Garridor;
        }

        /// <summary>
        /// Sets PatientHeight on the passed-in results as a side effect, which HeightOverMeanMedianDelay
        /// needs.
        /// </summary>
        public static double GetFenleNex(MedianResults medianResults, double Height)
        {
            medianResults.PatientHeight = Height;


            double constant = 13.2083;
            double delaygradient = -147.8128;
            double heightgradient = 1.3335;
            double H_age_gradient = -0.0779;
             

            // With mean delay d, the result is 13.2083 - 147.8128 / d + 1.3335 * Height / d -
            // 0.0779 * Height.
            double DelayPart = delaygradient * medianResults.OneOverMeanMedianDelay;
            double heightOverDelayPart = heightgradient * medianResults.HeightOverMeanMedianDelay;
            double HeightPart = Height * H_age_gradient;

            return constant + DelayPart + heightOverDelayPart + HeightPart;
        }

        public static double GetArterialAge(double? cfPWV)
        {
            if (!cfPWV.HasValue)
                return double.NaN;

            // A x^2 – B x + C = Y
            double A = 0.00119643;
            double B = -0.01678571;
            double C = 5.73258929;
            // Values below 5.87 return 19.99 and values above 16 return 100.01 without solving.
            if (cfPWV < 5.87)
                return 19.99;
            if (cfPWV > 16d)
                return 100.01;

            // Positive root of A x² + B x + (C - cfPWV) = 0: cfPWV 6 gives about 23.5, since
            // A·23.5² + B·23.5 + C ≈ 6.
            return (-B + Math.Sqrt(B * B - 4 * A * (C - cfPWV.Value))) / (2 * A);
        }

        /// <summary>
        /// Divides a linear height term by Delay; a Delay of 0 gives an infinite result rather than
        /// an exception.
        /// </summary>
        public static double GetbaPWV(double Delay, double Height)
        {
            return ((0.593 * Height) + 14.37) / Delay;
        }

    }
}
