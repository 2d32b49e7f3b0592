using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO.Ports;
using System.Linq;
using System.Threading;

namespace AbpiMdApp.Connectivity
{
    /// <summary>
    /// The emulated device. Replies to GETSN, SWVERSION, GETSTATUS and GETCALI are queued in
    /// VirtualOutput, which the connector reads as the port. What the device sends on its own
    /// (the samples and result of START, the answer to HISTORY) goes out through DataReceived on
    /// the processor's thread, 100 lines a second, as the real device streams.
    /// A result record is "time armSys armDia armMean leftSys leftDia leftMean rightSys rightDia
    /// rightMean heartRate leftAbpi rightAbpi armErrors leftErrors rightErrors deflationStart
    /// deflationEnd": space-separated invariant numbers, time in whole seconds since 1970-01-01 on
    /// the device clock (set by SETTIME), pressures in mmHg, errors as MeasurementErrors bits,
    /// deflation start and end as sample indexes. START ends with "RESULT " + record; HISTORY sends
    /// "HISTORY " + record for every stored measurement, oldest first, then "HISTORY END".
    /// </summary>
    public class EmulatedSerialDataProcessor : SerialDataProcessor
    {
        public override event StringHandler DataReceived;

        public Queue<string> VirtualOutput { get; set; } = new Queue<string>();

        /// <summary>
        /// Counts at 0, 100, 200 and 300 mmHg for the arm, left ankle and right ankle cuff.
        /// </summary>
        private static readonly float[][] calibration =
        {
            new float[] { 8251, 26740, 45217, 63683 },
            new float[] { 8272, 26799, 45183, 63803 },
            new float[] { 8449, 26952, 45398, 63933 }
        };

        private static readonly Random random = new Random();

        /// <summary>
        /// The device's memory, kept while the program runs; it starts with three measurements
        /// made on the device alone on the days before.
        /// </summary>
        private static readonly List<string> history = Enumerable.Range(1, 3).Reverse().Select(d => Measure(DateTime.Now.AddDays(-d)).Last().Substring(7)).ToList();

        private static TimeSpan clockOffset = TimeSpan.Zero;

        private readonly Queue<string> output = new Queue<string>();
        private bool working;

        public EmulatedSerialDataProcessor(SerialPort port) : base(port)
        {
        }

        public void SetCommand(string command)
        {
            switch (command.Split(' ')[0])
            {
                case "GETSN":
                    VirtualOutput.Enqueue("SIM00001");
                    break;
                case "SWVERSION":
                    VirtualOutput.Enqueue("1.43");
                    break;
                case "GETSTATUS":
                    lock (output)
                    {
                        VirtualOutput.Enqueue(output.Count > 0 ? "WORKING" : "IDLE");
                    }
                    break;
                case "GETCALI":
                    foreach (var counts in calibration)
                    {
                        VirtualOutput.Enqueue(string.Join(" ", counts));
                    }
                    break;
                case "SETTIME":
                    clockOffset = new DateTime(1970, 1, 1).AddSeconds(int.Parse(command.Split('*')[1])) - DateTime.Now;
                    break;
                case "START":
                    var lines = Measure(DateTime.Now + clockOffset);
                    history.Add(lines.Last().Substring(7));
                    lock (output)
                    {
                        lines.ForEach(output.Enqueue);
                    }
                    break;
                case "HISTORY":
                    lock (output)
                    {
                        history.ForEach(h => output.Enqueue("HISTORY " + h));
                        output.Enqueue("HISTORY END");
                    }
                    break;
            }
        }

        public override void Start()
        {
            if (!working)
            {
                working = true;
                new Thread(Send) { IsBackground = true }.Start();
            }
        }

        public override void Stop()
        {
            working = false;
        }

        private void Send()
        {
            // Paced on a clock, so the rate does not depend on the timer's resolution.
            var clock = Stopwatch.StartNew();
            long due = 0;
            while (working)
            {
                string line = null;
                lock (output)
                {
                    if (output.Count > 0)
                    {
                        line = output.Dequeue();
                    }
                }
                if (line == null)
                {
                    Thread.Sleep(10);
                    clock.Restart();
                    due = 0;
                    continue;
                }
                DataReceived?.Invoke(line);
                due += 10;
                if (due > clock.ElapsedMilliseconds)
                {
                    Thread.Sleep((int)(due - clock.ElapsedMilliseconds));
                }
            }
        }

        /// <summary>
        /// One synthetic measurement at 100 samples a second: the cuffs are pumped in 8 s to 30 mmHg
        /// above the highest systolic pressure, let down at 4 mmHg/s to 40 mmHg and emptied in 2 s.
        /// Each cuff carries its artery's pulse, largest at the mean pressure, half of that at the
        /// systolic and 0.8 at the diastolic pressure; the ankle pulses arrive 10 to 12 samples
        /// after the arm's. The last line is the result.
        /// </summary>
        private static List<string> Measure(DateTime time)
        {
            double[] sys = new double[3], dia = new double[3], mean = new double[3];
            int[] delay = { 0, 10 + random.Next(3), 10 + random.Next(3) };
            sys[0] = 110 + random.Next(30);
            dia[0] = 65 + random.Next(20);
            for (int c = 1; c < 3; c++)
            {
                sys[c] = Math.Round(sys[0] * (0.9 + random.NextDouble() * 0.35));
                dia[c] = dia[0] + random.Next(6);
            }
            for (int c = 0; c < 3; c++)
            {
                mean[c] = Math.Round(dia[c] + (sys[c] - dia[c]) / 3);
            }
            int heartRate = 60 + random.Next(30);
            double top = sys.Max() + 30;
            int deflationStart = 800;
            int deflationEnd = deflationStart + (int)((top - 40) / 0.04);

            var lines = new List<string>();
            for (int i = 0; i < deflationEnd + 200; i++)
            {
                double cuff = i < deflationStart ? top * i / deflationStart : i < deflationEnd ? top - 0.04 * (i - deflationStart) : 40 * (deflationEnd + 200 - i) / 200.0;
                var counts = new int[3];
                for (int c = 0; c < 3; c++)
                {
                    double envelope = cuff > mean[c] ? Math.Pow(0.5, Math.Pow((cuff - mean[c]) / (sys[c] - mean[c]), 2)) : Math.Pow(0.8, Math.Pow((mean[c] - cuff) / (mean[c] - dia[c]), 2));
                    double phase = ((i - delay[c]) * heartRate / 6000.0 % 1 + 1) % 1;
                    double pulse = phase < 0.1 ? phase / 0.1 : Math.Exp((0.1 - phase) * 5);
                    counts[c] = Counts(c, cuff + (c == 0 ? 3 : 2) * envelope * pulse);
                }
                lines.Add(string.Format("{0:D5}{1:D5}{2:D5}", counts[0], counts[1], counts[2]));
            }

            var record = new double[] { (long)(time - new DateTime(1970, 1, 1)).TotalSeconds, sys[0], dia[0], mean[0], sys[1], dia[1], mean[1], sys[2], dia[2], mean[2],
                heartRate, Math.Round(sys[1] / sys[0], 2), Math.Round(sys[2] / sys[0], 2), 0, 0, 0, deflationStart, deflationEnd };
            lines.Add("RESULT " + string.Join(" ", record.Select(v => v.ToString(CultureInfo.InvariantCulture))));
            return lines;
        }

        /// <summary>
        /// Inverse of the connector's adc2p: linear between the calibration points.
        /// </summary>
        private static int Counts(int cuff, double pressure)
        {
            int segment = Math.Min((int)(pressure / 100), 2);
            return (int)Math.Round(calibration[cuff][segment] + (pressure - 100 * segment) * (calibration[cuff][segment + 1] - calibration[cuff][segment]) / 100);
        }
    }
}
