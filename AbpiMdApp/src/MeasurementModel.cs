using AbpiMdApp.Connectivity;
using OxyPlot;
using OxyPlot.Series;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reactive.Subjects;
using System.Threading;

namespace AbpiMdApp
{
    /// <summary>
    /// The main window's model: the device connector, the measurement on screen with its four
    /// plots, and the measurement history. The connector's lines arrive on its reader thread and
    /// are handled on the thread that created the model (the UI thread), in order.
    /// </summary>
    public class MeasurementModel : PropertyChangedTemplate, INotifyPropertyChanged
    {
        private readonly SynchronizationContext context = SynchronizationContext.Current ?? new SynchronizationContext();
        private readonly Subject<MeasurementSample> samples = new Subject<MeasurementSample>();
        /// <summary>
        /// Result records of the device's HISTORY answer, until its "HISTORY END".
        /// </summary>
        private readonly List<string> historyBuffer = new List<string>();
        private MeasurementData measurement;
        private ObservableCollection<MeasurementData> filteredMeasurementList;
        private string measurementListFilter;
        private string lastSynchronizationTime;
        private MeasurementErrors measurementError;
        private string measurementErrorDisplayValue;
        private bool measurementInProgress;

        public event EventHandler MeasurementCompleted;

        public MeasurementModel()
        {
            Connector = Properties.Settings.Default.UseEmulatedDevice ? new EmulatedAbpiMdConnector() : new AbpiMdConnector();
            Connector.SampleReceived += (s, sample) => context.Post(_ => AddSample(sample), null);
            Connector.RawSampleReceived += (s, raw) => context.Post(_ => ReadLine(raw.Data), null);
            MeasurementList = new ObservableCollection<MeasurementData>();
            NewMeasurement();
        }

        public AbpiMdConnector Connector { get; set; }

        public MeasurementData Measurement
        {
            get { return measurement; }
            set
            {
                measurement = value;
                NotifyPropertyChanged("Measurement");
            }
        }

        /// <summary>
        /// Newest first.
        /// </summary>
        public ObservableCollection<MeasurementData> MeasurementList { get; set; }

        public ObservableCollection<MeasurementData> FilteredMeasurementList
        {
            get { return filteredMeasurementList; }
            set
            {
                filteredMeasurementList = value;
                NotifyPropertyChanged("FilteredMeasurementList");
            }
        }

        /// <summary>
        /// Setting it, even to the same text, rebuilds FilteredMeasurementList: with an empty filter
        /// every measurement, else those whose patient name, ID number, description or date contain
        /// it in any letter case.
        /// </summary>
        public string MeasurementListFilter
        {
            get { return measurementListFilter; }
            set
            {
                measurementListFilter = value;
                FilteredMeasurementList = new ObservableCollection<MeasurementData>(MeasurementList.Where(m => string.IsNullOrWhiteSpace(value)
                    || new[] { m.Patient.FirstName, m.Patient.LastName, m.Patient.IdNumber, m.Description, m.MeasureStart.ToString("d") }.Any(f => f?.IndexOf(value.Trim(), StringComparison.CurrentCultureIgnoreCase) >= 0)));
                NotifyPropertyChanged("MeasurementListFilter");
            }
        }

        public string LastSynchronizationTime
        {
            get { return lastSynchronizationTime; }
            set
            {
                lastSynchronizationTime = value;
                NotifyPropertyChanged("LastSynchronizationTime");
            }
        }

        /// <summary>
        /// Also sets MeasurementErrorDisplayValue to the error's text (null for None).
        /// </summary>
        public MeasurementErrors MeasurementError
        {
            get { return measurementError; }
            set
            {
                measurementError = value;
                MeasurementErrorDisplayValue = MeasurementErrorHelper.GetErrorDescription(value);
                NotifyPropertyChanged("MeasurementError");
            }
        }

        public string MeasurementErrorDisplayValue
        {
            get { return measurementErrorDisplayValue; }
            set
            {
                measurementErrorDisplayValue = value;
                NotifyPropertyChanged("MeasurementErrorDisplayValue");
            }
        }

        /// <summary>
        /// Raised only when the value changes: true at the first sample, false at the result.
        /// </summary>
        public bool MeasurementInProgress
        {
            get { return measurementInProgress; }
            set
            {
                if (value != measurementInProgress)
                {
                    measurementInProgress = value;
                    NotifyPropertyChanged("MeasurementInProgress");
                }
            }
        }

        /// <summary>
        /// Set by the window when it sends START, cleared when the first sample arrives.
        /// </summary>
        public bool MeasurementStarting { get; set; }

        /// <summary>
        /// Every sample of a measurement in progress, on the model's thread.
        /// </summary>
        public IObservable<MeasurementSample> MeasurementObserver
        {
            get { return samples; }
        }

        public PlotModel PlotModelArm { get; set; } = new PlotModel();
        public PlotModel PlotModelBrachial { get; set; } = new PlotModel();
        public PlotModel PlotModelLeftAnkle { get; set; } = new PlotModel();
        public PlotModel PlotModelRightAnkle { get; set; } = new PlotModel();

        public void NewMeasurement()
        {
            LoadMeasurement(new MeasurementData());
        }

        /// <summary>
        /// Shows the measurement: its curves in the plots and its first error.
        /// </summary>
        public void LoadMeasurement(MeasurementData measurement)
        {
            Measurement = measurement;
            ShowPoints();
            MeasurementError = ErrorData.ErrorNumberToErrorList(measurement.MeasurementErrors.BrachialError | measurement.MeasurementErrors.LeftAnkleError | measurement.MeasurementErrors.RightAnkleError).FirstOrDefault();
        }

        /// <summary>
        /// The saved measurements of the logged-in user, newest first.
        /// </summary>
        public void LoadMeasurementHistory()
        {
            MeasurementList = new ObservableCollection<MeasurementData>(DataSerializer.LoadFiles<MeasurementData>(null, null, MainWindow.LoginSettings.UserName).OrderByDescending(m => m.MeasureStart));
            NotifyPropertyChanged("MeasurementList");
            MeasurementListFilter = MeasurementListFilter;
        }

        /// <summary>
        /// Sets the device clock and asks for its stored results; see ReadLine.
        /// </summary>
        public void SynchronizeHistory()
        {
            ClearHistoryBuffer();
            Connector.SendTime(DateTime.Now);
            Connector.Synchronize();
        }

        public void ClearHistoryBuffer()
        {
            lock (historyBuffer)
            {
                historyBuffer.Clear();
            }
        }

        /// <summary>
        /// Drops the samples of a measurement that will get no result.
        /// </summary>
        public void ClearResultBuffer()
        {
            if (MeasurementInProgress)
            {
                Measurement.MeasurementPoints.Clear();
                ShowPoints();
            }
            MeasurementInProgress = false;
            MeasurementStarting = false;
        }

        private void AddSample(MeasurementSample sample)
        {
            if (!MeasurementInProgress)
            {
                if (sample.IsZero)
                {
                    return;
                }
                // A fresh measurement (from NewMeasurement) keeps what was entered for it.
                if (Measurement.MeasurementPoints.Count > 0 || MeasurementList.Contains(Measurement))
                {
                    Measurement = new MeasurementData();
                }
                Measurement.MeasureStart = DateTime.Now;
                Measurement.DeviceSerial = Connector.Device?.SerialNumber;
                ShowPoints();
                MeasurementError = MeasurementErrors.None;
                MeasurementStarting = false;
                MeasurementInProgress = true;
            }
            AddPoint(Measurement.MeasurementPoints.Count, sample);
            Measurement.AddMeasurementSample(sample);
            samples.OnNext(sample);
        }

        /// <summary>
        /// Reads the device's "RESULT" and "HISTORY" lines (format in EmulatedSerialDataProcessor).
        /// A result completes the measurement in progress. History records are collected until
        /// "HISTORY END"; those not yet in the list become Synchronized measurements.
        /// </summary>
        private void ReadLine(string line)
        {
            if (line.StartsWith("RESULT ") && MeasurementInProgress)
            {
                FillResult(Measurement, line.Substring(7));
                Measurement.MeasureEnd = DateTime.Now;
                // Rebuilds the filtered points with the deflation now known.
                Measurement.FilteredPoints = null;
                MeasurementInProgress = false;
                MeasurementList.Insert(0, Measurement);
                MeasurementListFilter = MeasurementListFilter;
                DataSerializer.SaveObject(Measurement, Measurement.Id, MainWindow.LoginSettings.UserName);
                LoadMeasurement(Measurement);
                MeasurementCompleted?.Invoke(this, EventArgs.Empty);
            }
            else if (line == "HISTORY END")
            {
                lock (historyBuffer)
                {
                    foreach (string record in historyBuffer)
                    {
                        var synchronized = new MeasurementData { Synchronized = true, DisplayNoCharts = true, DeviceSerial = Connector.Device?.SerialNumber };
                        FillResult(synchronized, record);
                        if (!MeasurementList.Any(m => m.DeviceSerial == synchronized.DeviceSerial && m.MeasureStart == synchronized.MeasureStart))
                        {
                            MeasurementList.Insert(MeasurementList.TakeWhile(m => m.MeasureStart > synchronized.MeasureStart).Count(), synchronized);
                            DataSerializer.SaveObject(synchronized, synchronized.Id, MainWindow.LoginSettings.UserName);
                        }
                    }
                    historyBuffer.Clear();
                }
                MeasurementListFilter = MeasurementListFilter;
                LastSynchronizationTime = DateTime.Now.ToString("g");
                DataSerializer.SaveObject(LastSynchronizationTime, "SyncTime", "");
            }
            else if (line.StartsWith("HISTORY "))
            {
                lock (historyBuffer)
                {
                    historyBuffer.Add(line.Substring(8));
                }
            }
        }

        private static void FillResult(MeasurementData measurement, string record)
        {
            var values = record.Split(' ').Select(f => double.Parse(f, CultureInfo.InvariantCulture)).ToArray();
            // Seconds since 1970 on the device clock, which SynchronizeHistory sets to local time.
            measurement.MeasureStart = new DateTime(1970, 1, 1).AddSeconds(values[0]);
            measurement.EndBrachialPressure = new BloodPressure { SystolicPressure = (float)values[1], DiastolicPressure = (float)values[2], MeanPressure = (float)values[3] };
            measurement.EndLeftAnklePressure = new BloodPressure { SystolicPressure = (float)values[4], DiastolicPressure = (float)values[5], MeanPressure = (float)values[6] };
            measurement.EndRightAnklePressure = new BloodPressure { SystolicPressure = (float)values[7], DiastolicPressure = (float)values[8], MeanPressure = (float)values[9] };
            measurement.HeartRate = (int)values[10];
            measurement.LeftAbpi = (float)values[11];
            measurement.RightAbpi = (float)values[12];
            measurement.MeasurementErrors = new ErrorData { BrachialError = (int)values[13], LeftAnkleError = (int)values[14], RightAnkleError = (int)values[15] };
            measurement.DeflationStartSample = (int)values[16];
            measurement.DeflationEndSample = (int)values[17];
        }

        /// <summary>
        /// Replaces the plotted curves with those of Measurement.
        /// </summary>
        private void ShowPoints()
        {
            foreach (var plot in new[] { PlotModelArm, PlotModelBrachial, PlotModelLeftAnkle, PlotModelRightAnkle })
            {
                (plot.Series.FirstOrDefault() as LineSeries)?.Points.Clear();
            }
            for (int i = 0; i < Measurement.MeasurementPoints.Count; i++)
            {
                AddPoint(i, Measurement.MeasurementPoints[i]);
            }
            foreach (var plot in new[] { PlotModelArm, PlotModelBrachial, PlotModelLeftAnkle, PlotModelRightAnkle })
            {
                plot.InvalidatePlot(true);
            }
        }

        /// <summary>
        /// x is the sample's index, y its pressure; the window adds each plot's line series.
        /// </summary>
        private void AddPoint(int index, MeasurementSample sample)
        {
            (PlotModelArm.Series.FirstOrDefault() as LineSeries)?.Points.Add(new DataPoint(index, sample.BrachialPressure));
            (PlotModelBrachial.Series.FirstOrDefault() as LineSeries)?.Points.Add(new DataPoint(index, sample.BrachialPressure));
            (PlotModelLeftAnkle.Series.FirstOrDefault() as LineSeries)?.Points.Add(new DataPoint(index, sample.LeftAnklePressure));
            (PlotModelRightAnkle.Series.FirstOrDefault() as LineSeries)?.Points.Add(new DataPoint(index, sample.RightAnklePressure));
        }
    }
}
