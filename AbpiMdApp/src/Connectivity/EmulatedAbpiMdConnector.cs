/*
 * Emulates an ABPI_MD device for the connector interface, with no hardware behind it. A
 * VirtualSerialPort routes WriteLine to an EmulatedSerialDataProcessor and serves ReadLine from
 * that processor's output queue, so commands and replies look like serial traffic. Connect starts
 * a BackgroundWorker that runs ConnectAsync, which does these steps in order: drain pending lines,
 * wait for an idle state, read the serial number and software version, then load calibration.
 * FinishConnecting then wires the processor's events and starts acquisition. Incoming lines go
 * through dataProcessor_DataReceived, which raises the string, sample and raw events. adc2p
 * converts readings using the loaded calibration.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO.Ports;
using System.Linq;
using System.Management;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;

namespace AbpiMdApp.Connectivity {
    public class EmulatedAbpiMdConnector : AbpiMdConnector, INotifyPropertyChanged {

        #region Member Variables
        private bool connected = false;
        /// <summary>
        /// Created by each ConnectAsync run and shared by every command method; it stays null until
        /// the first connect attempt.
        /// </summary>
        private VirtualSerialPort serial;
        private EmulatedSerialDataProcessor dataProcessor;
        /// <summary>
        /// Kept so that Disconnect can cancel a connect that is still running.
        /// </summary>
        private BackgroundWorker worker;
        private bool isConnecting;
        #endregion

        #region Constructors

        public EmulatedAbpiMdConnector()
            : base()
        {
            // Holds a blank CalibrationData until ConnectAsync replaces it with read or default
            // values.
            calibrationData = new CalibrationData();
        }

        #endregion
        #region Events
        public override event PropertyChangedEventHandler PropertyChanged;
        public override event EventHandler<MeasurementSample> SampleReceived;
        public override event EventHandler<RawSampleData> RawSampleReceived;
        public override event EventHandler Error;
        public override event EventHandler<StringData> DataReceived;
        #endregion
        public override AbpiMdDevice Device {
            get { return device; }
            set {device = value; NotifyPropertyChanged("Device");}
        }
        public override bool Connected {
            get { return connected; }
            set { connected = value; NotifyPropertyChanged("Connected"); }
        }

        /// <summary>
        /// Returns a new device on the fixed port name "SimPort" on every call, so the null check
        /// in ConnectAsync always passes here.
        /// </summary>
        public static AbpiMdDevice DetectConnectedDevice()
        {
            AbpiMdDevice device = new AbpiMdDevice();
            device.SerialPort = "SimPort";
            return device;
        }
        /// <summary>
        /// shouldPause is set around the GETSN exchange and cleared on both the success and failure
        /// paths. Any line read counts as a reply.
        /// </summary>
        public override bool Ping()
        {
            if (Connected)
            {
                dataProcessor.shouldPause = true;
                try
                {
                    serial.WriteLine("GETSN");
                    serial.ReadLine();
                    dataProcessor.shouldPause = false;
                    return true;
                }
                catch (Exception e)
                {
                    dataProcessor.shouldPause = false;
                    App.Log.Warn("Ping error: ", e);
                    return false;
                }
            }
            return false;
        }
        /// <summary>
        /// The IsConnecting guard ignores repeated calls while a worker is running. ConnectAsync
        /// runs on the worker thread, and FinishConnecting runs when it completes, including after
        /// an early return.
        /// </summary>
        public override void Connect(bool firstConnect = false)
        {
            if (!IsConnecting)
            {

                IsConnecting = true;
                this.worker = new BackgroundWorker();
                this.worker.WorkerSupportsCancellation = true;
                this.worker.DoWork += ConnectAsync;
                this.worker.RunWorkerCompleted += FinishConnecting;
                this.worker.RunWorkerAsync();
            }
        }
        /// <summary>
        /// Subscribes to the processor built by this attempt. StartAcquisition does nothing when
        /// ConnectAsync left Connected false. Any exception from these steps is logged, and
        /// IsConnecting is cleared either way.
        /// </summary>
        public override void FinishConnecting(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                dataProcessor.DataReceived += dataProcessor_DataReceived;
                dataProcessor.Error += (s, ev) => Error?.Invoke(s, ev);
                StartAcquisition();
                serial.DiscardInBuffer();
                Connected = connected;
            }
            catch (Exception ex)
            {
                App.Log.Error("error connecting to device.", ex);
            }
            IsConnecting = false;
        }
        public override void ConnectAsync(object sender, DoWorkEventArgs e)
        {
            Device = DetectConnectedDevice();

            if (Device != null && !Connected)
            {
                dataProcessor = new EmulatedSerialDataProcessor(serial);
                serial = new VirtualSerialPort(dataProcessor);
                serial.ReadTimeout = 2000;
                bool parsingData = false;
                // clear the input buffer
                DateTime start = DateTime.Now;
                double readbufTime = 70;
                var free = false;
                // Reads until ReadLine throws, which is taken to mean the queue is empty; any line
                // that is read marks data as flowing. The loop gives up after 70 seconds.
                while ((DateTime.Now - start).TotalSeconds < readbufTime && !free)
                {
                    try
                    {
                        serial.ReadLine();
                        parsingData = true; //do things faster if we see that data is being sent
                        App.Log.Debug("Waiting for false signal.");
                    }
                    catch
                    {
                        App.Log.Debug("No signal received, buffer clear.");
                        free = true;
                    }
                }
                if (!free)
                {
                    App.Log.Debug("Could not free buffer in 70 seconds, aborting.");
                    return;
                }
                //old behavior exemption
                if (IsVersionCheckCompatible(MinimumSWVersionForGetState))
                {

                    int state = -1;
                    start = DateTime.Now;
                    // Polls GetState until it reports 2 (IDLE) or 60 seconds pass. A reply of 1
                    // (WORKING) has already slept 500 ms inside GetState.
                    while (state != 2 && ((DateTime.Now - start).TotalSeconds < 60))
                    {
                        state = GetState();
                        App.Log.Debug("State: " + state);
                    }
                    if (state != 2)
                    {
                        MessageBox.Show(Localization.Get("CouldNotConnect"));
                        return;
                    }
                }
                else if (parsingData)
                {
                    // On older versions there is no status query, so this reads up to five more
                    // lines or waits 60 seconds, then pauses 5 seconds.
                    int numLines = 0;
                    start = DateTime.Now;
                    while ((DateTime.Now - start).TotalSeconds < 60 && numLines < 5)
                    {
                        try
                        {
                            serial.ReadLine();
                            numLines++;
                        }
                        catch { }
                    }
                    Thread.Sleep(5000);
                }
                App.Log.Debug("Signal was clear, sending serial request.");
                try
                {
                    // The serial number is taken as the very next line, so this relies on the
                    // buffer having been drained above.
                    serial.WriteLine("GETSN");
                    App.Log.Debug("-> GETSN");
                    string sn = serial.ReadLine();
                    Device.SerialNumber = sn;
                    App.Log.Debug("Serial number: " + sn);
                    serial.WriteLine("SWVERSION");
                    App.Log.Debug("-> SWVERSION");
                    string swVersion;
                    try
                    {
                        swVersion = serial.ReadLine();
                    }
                    catch (TimeoutException)
                    {
                        // Only a timeout falls back to "1.43"; any other read failure drops to the
                        // outer catch and leaves Connected false.
                        swVersion = "1.43";
                    }
                    App.Log.Debug("Software version: " + swVersion);
                    AbpiMdDevice.SoftwareVersion = swVersion;
                    DeviceUpdateAvailable = IsUpdateAvailable(AbpiMdDevice.SoftwareVersion);
                    // Case-insensitive substring test: a version string such as "1.50-Wave" sets
                    // Wave to true.
                    if (AbpiMdDevice.SoftwareVersion.ToLower().IndexOf("wave") != -1)
                        Device.Wave = true;
                    else
                        Device.Wave = false;


                    // Newer versions report per-channel calibration; older ones use the fixed
                    // table from GetDefaultCalibrationData.
                    if (IsVersionCheckCompatible(MinimumSWVersionForGetCaliXChannel))
                    {
                        calibrationData = GetCalibrationData(serial);
                    }
                    else
                    {
                        calibrationData = GetDefaultCalibrationData();
                    }
                    // Reached only when every step above succeeded. Any exception, or calibration
                    // data that could not be read, leaves Connected false.
                    Connected = calibrationData != null;
                }
                catch { }
            }
        }

        /// <summary>
        /// Sends GETCALI and reads three lines, one per channel. Fields 0 to 3 of line i become
        /// adc0, adc100, adc200 and adc300 for channel i, and all four offsets are zero. A missing
        /// field, a parse failure or a failed read returns null.
        /// </summary>
        public override CalibrationData GetCalibrationData(SerialPort serial_tmp)
        {
            try
            {
                VirtualSerialPort serial = (VirtualSerialPort)serial_tmp;
                serial.WriteLine("GETCALI");
                App.Log.Debug("-> GETCALI");
                string line1 = serial.ReadLine();
                App.Log.Debug(line1);
                string line2 = serial.ReadLine();
                App.Log.Debug(line2);
                string line3 = serial.ReadLine();
                App.Log.Debug(line3);
                var vals1 = line1.Split(' ');
                var vals2 = line2.Split(' ');
                var vals3 = line3.Split(' ');

                var cal = new CalibrationData()
                {
                    adc0 = new float[3] { float.Parse(vals1[0]), float.Parse(vals2[0]), float.Parse(vals3[0]) },
                    adc100 = new float[3] { float.Parse(vals1[1]), float.Parse(vals2[1]), float.Parse(vals3[1]) },
                    adc200 = new float[3] { float.Parse(vals1[2]), float.Parse(vals2[2]), float.Parse(vals3[2]) },
                    adc300 = new float[3] { float.Parse(vals1[3]), float.Parse(vals2[3]), float.Parse(vals3[3]) },
                    Offset = new int[4]
                };
                return cal;
            }
            catch { return null; }
        }

        /// <summary>
        /// Fixed per-channel breakpoints with zero offsets, used when the version is too old to
        /// report calibration.
        /// </summary>
        public override CalibrationData GetDefaultCalibrationData()
        {
            try
            {
                var cal = new CalibrationData()
                {
                    adc0 = new float[3] { 8251, 8272, 8449 },
                    adc100 = new float[3] { 26740, 26799, 26952 },
                    adc200 = new float[3] { 45217, 45183, 45398 },
                    adc300 = new float[3] { 63683, 63803, 63933 },
                    Offset = new int[4]

                };
                return cal;
            }
            catch { return null; }
        }
        public override void CloseSerial()
        {
        }
        /// <summary>
        /// When connected, this stops the processor and clears the serial number. Otherwise it only
        /// requests cancellation of a running connect worker and resets both flags.
        /// </summary>
        public override void Disconnect()
        {
            if (Connected)
            {
                // The processor stops sending; a new connect makes and starts a new one.
                StopAcquisition();
                Connected = false;
                Device.SerialNumber = null;
            }
            else
            {
                if (worker?.IsBusy == true)
                {
                    worker.CancelAsync();
                    IsConnecting = false;
                    Connected = false;
                }
            }
        }

        public override bool IsConnecting
        {
            get { return isConnecting; }
            set
            {
                isConnecting = value;
                NotifyPropertyChanged("IsConnecting");
            }
        }
        /// <summary>
        /// Sends AACQ before starting the processor, and only while connected.
        /// </summary>
        public override bool StartAcquisition()
        {
            if (!Connected) { return false; }
            AcquisitionActive = true;
            serial.WriteLine("AACQ");
            App.Log.Debug("-> AACQ");
            dataProcessor.Start();
            return true;
        }
        public override void StopAcquisition()
        {
            dataProcessor.Stop();
            AcquisitionActive = false;
        }
        /// <summary>
        /// Restarts the processor only; it sends no AACQ and leaves AcquisitionActive as it is.
        /// </summary>
        public override void RestartAcquisition()
        {
            dataProcessor.Stop();
            dataProcessor.Start();
        }
        /// <summary>
        /// Returns true once HISTORY is written; no reply is read here.
        /// </summary>
        public override bool Synchronize()
        {
            try
            {
                serial.WriteLine("HISTORY");
                App.Log.Debug("-> HISTORY");
                return true;
            }
            catch { return false; }
        }
        public override bool SendTime(DateTime time)
        {
            try
            {
                // Sends whole seconds since 1970-01-01, with no time-zone conversion: 1970-01-02
                // 00:00 gives "SETTIME *86400*".
                string command = "SETTIME *" + ((int)time.Subtract(new DateTime(1970, 1, 1)).TotalSeconds) + "*";
                serial.WriteLine(command);
                App.Log.Debug("-> " + command);
                return true;
            }
            catch { return false; }
        }

        /// <summary>
        /// Returns 1 for a line starting WORKING (after a 500 ms pause), 2 for IDLE, and -1 on
        /// timeout or a failed write.
        /// </summary>
        public override int GetState()
        {
            try
            {
                string command = "GETSTATUS";
                serial.WriteLine(command);
                App.Log.Debug("-> " + command);
                //responses could be anything, they arent truly synced, expect up to 30 seconds for a response.
                DateTime start = DateTime.Now;
                double timeout = 30;
                int state = -1;
                string res;
                while ((DateTime.Now - start).TotalSeconds < timeout)
                {
                    try
                    {
                        res = serial.ReadLine();
                        if (res.StartsWith("WORKING"))
                        {
                            Thread.Sleep(500);
                            state = 1; return state;
                        }
                        else if (res.StartsWith("IDLE"))
                        {
                            state = 2;
                            return state;
                        }
                        else
                        {
                            // Any other line restarts the 30-second window, so a steady stream of
                            // unrelated lines keeps the wait going; failed reads do not restart
                            // it.
                            start = DateTime.Now;
                        }

                    }
                    catch { }
                }
                return state;
            }
            catch { return -1; }
        }
        /// <summary>
        /// Sends SWVERSION and reads lines for up to one second. It returns true when a line's
        /// first four characters parse as a number, in the invariant culture, of at least the given
        /// version: "1.45" passes for 1.43 and fails for 1.50. Lines shorter than four characters
        /// throw inside the loop and are skipped.
        /// </summary>
        public override bool IsVersionCheckCompatible(double version)
        {
            try {
                string command = "SWVERSION";
                serial.WriteLine(command);
                App.Log.Debug("-> " + command);
                DateTime start = DateTime.Now;
                double timeout = 1;
                bool found = false;
                string res;
                float v;
                while ((DateTime.Now - start).TotalSeconds < timeout && !found)
                {
                    try
                    {
                        res = serial.ReadLine();
                        if(float.TryParse(res.Substring(0,4), NumberStyles.Any, CultureInfo.InvariantCulture, out v) && v >= version)
                        {
                            found = true;
                            break;
                        }
                        
                    }
                    catch { }
                }
                return found;
            }
            catch { return false; }
        }

        /// <summary>
        /// Piecewise linear map across the breakpoints, with 100 per segment. With the default
        /// channel 0 table and zero offset, bin 17495.5 gives (17495.5 - 8251) * 100 / (26740 -
        /// 8251) = 50. Values below adc0 come out negative, and values above adc300 extrapolate
        /// past 300.
        /// </summary>
        public override double adc2p(int intBin, Channel channel)
        {
            float b = intBin;
            b -= calibrationData.Offset[(int)channel];
            if (b < calibrationData.adc100[(int)channel])
            {
                return ((double)(b - calibrationData.adc0[(int)channel])) * 100 / ((double)(calibrationData.adc100[(int)channel] - calibrationData.adc0[(int)channel]));
            }
            else if (b < calibrationData.adc200[(int)channel])
            {
                return ((double)(b - calibrationData.adc100[(int)channel])) * 100 / ((double)(calibrationData.adc200[(int)channel] - calibrationData.adc100[(int)channel])) + 100;
            }
            else
            {
                return ((double)(b - calibrationData.adc200[(int)channel])) * 100 / ((double)(calibrationData.adc300[(int)channel] - calibrationData.adc200[(int)channel])) + 200;
            }
        }
        /// <summary>
        /// Trims CR, LF and spaces, then always raises DataReceived. A line with 15 consecutive
        /// digits anywhere becomes a MeasurementSample, and it also goes out raw when it starts
        /// with 00, 01 or 02. Every other line goes out only as raw data.
        /// </summary>
        public override void dataProcessor_DataReceived(string data)
        {

            App.Log.Debug("Input: " + data);
            data = data.Trim("\r\n ".ToCharArray());
            this.DataReceived?.Invoke(this, new StringData() { Data = data });
            if (Regex.IsMatch(data, "\\d{15}"))
            {
                MeasurementSample m = new MeasurementSample(data, this);
                if (SampleReceived != null)
                {
                    SampleReceived(this, m);
                }
                if ((data.StartsWith("00") || data.StartsWith("01") || data.StartsWith("02")))
                {
                    if (RawSampleReceived != null)
                    { RawSampleReceived(this, new RawSampleData() { Data = data }); }
                }
            }
            else
            {
                if (RawSampleReceived != null)
                {
                    RawSampleReceived(this, new RawSampleData() { Data = data });
                }
            }

        }
        public override void NotifyPropertyChanged(string property)
        {
            if (this.PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
        /// <summary>
        /// Writes START only while connected; no reply is read.
        /// </summary>
        public override void StartMeasurement()
        {
            if (Connected)
            {
                serial.WriteLine("START");

            }
        }
        /// <summary>
        /// WriteLine, ReadLine and DiscardInBuffer hide the SerialPort members rather than override
        /// them. Only calls made through a VirtualSerialPort reference reach the processor, which is
        /// why GetCalibrationData casts.
        /// </summary>
        public class VirtualSerialPort : SerialPort
        {
            private readonly EmulatedSerialDataProcessor proc;
            public VirtualSerialPort(EmulatedSerialDataProcessor proc)
            {
                this.proc = proc;
            }
            public new void WriteLine(String line)
            {
                proc.SetCommand(line);
            }


            /// <summary>
            /// Takes the next queued line from the processor's output.
            /// </summary>
            public new String ReadLine()
            {
                return proc.VirtualOutput.Dequeue();
            }

            /// <summary>
            /// Clears the processor's whole output queue, which drops every line that has not been
            /// read yet.
            /// </summary>
            public new void DiscardInBuffer()
            {
                proc.VirtualOutput.Clear();
            }

        }
    }

}
