/*
 * Connects to a device whose port is flagged as ABPI, reads its identity and calibration, and
 * turns the lines it streams into events. Connect runs ConnectAsync on a BackgroundWorker.
 * ConnectAsync finds the port, waits for incoming traffic to stop, queries the serial number,
 * software version and calibration data, and sets the connected field. FinishConnecting then
 * builds a SerialDataProcessor on the same port and starts acquisition. From then on, each line
 * read on the processor's thread goes through dataProcessor_DataReceived into DataReceived,
 * SampleReceived and RawSampleReceived, while Ping, GetState, Synchronize and SendTime write to
 * that same port. The port and processor exist only after a connect attempt, and during the
 * connect the software version is also checked against an XML list on the configured update
 * server.
 */
using System;
using System.ComponentModel;
using System.IO.Ports;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Threading;
using System.Xml;
using System.Xml.XPath;

namespace AbpiMdApp.Connectivity
{
    /// <summary>
    /// Property changes for Device, Connected, IsConnecting, SynchronisingHistory and
    /// DeviceUpdateAvailable go through NotifyPropertyChanged on whatever thread sets them, which
    /// during a connect is the worker thread; AcquisitionActive and calibrationData raise nothing.
    /// </summary>
    public class AbpiMdConnector : INotifyPropertyChanged
    {
        //Holds the device state/data (SN, SWVer, CalibrationData)

        private string MesimedicalURI = Properties.Settings.Default.firmware_update_server;

        /// <summary>
        /// Both minimums go to IsVersionCheckCompatible, which compares them with the number read
        /// from the first four characters of the SWVERSION reply: from 1.36 the connect waits for
        /// the device to report IDLE, and from 1.2 calibration is read with GETCALI instead of the
        /// built-in defaults.
        /// </summary>
        protected const double MinimumSWVersionForGetState = 1.36;
        protected const double MinimumSWVersionForGetCaliXChannel = 1.2;

        /// <summary>
        /// Set from IsUpdateAvailable during each connect and reset to false at the end of every
        /// Disconnect.
        /// </summary>
        public bool DeviceUpdateAvailable
        {
            get { return deviceUpdateAvailable; }
            set
            {
                deviceUpdateAvailable = value;
                NotifyPropertyChanged("DeviceUpdateAvailable");
            }
        }

        /// <summary>
        /// Plain flag without notification: StartAcquisition sets it, StopAcquisition clears it.
        /// </summary>
        public bool AcquisitionActive { get; set; }

        #region Firmware Branch Nightmare

        /// <summary>
        /// Parses versions written as X.YZ with an optional suffix. Every exception in the
        /// constructors is swallowed, so a failed parse leaves Major and Minor at 0 and Branch
        /// empty. For example "1.36-wave" gives Major 1, Minor 36 and Branch "-wave".
        /// </summary>
        private class FirmwareVersion
        {
            //Let's trust that the software update items are nicely formatted ahead of time, no need to handle this ...
            public FirmwareVersion(string FirmwareString)
            {
                /*
                 X.YZ-Branch
                 ========
                 Versions contain the version number X.YZ and an optional "-Branch" suffix.
                 Our primary need here is to determine if the current version the local machine has is outdated
                 or on a different/equal branch.

                */

                //Parse Major
                try
                {
                    // Takes the text before the first dot; TryParse leaves 0 when it is not a
                    // number, and a null string throws inside Split and is caught.
                    int.TryParse(FirmwareString.Split(new char[] { '.' }).First(), out int data);
                    this.Major = data;

                    // Minor is the integer value of the digit run after the first dot, so "1.05"
                    // gives 5 and "1.36" gives 36; with no dot the run is empty and Minor stays 0.
                    int.TryParse(new string(FirmwareString.SkipWhile(e => e != '.').Skip(1).TakeWhile(e => char.IsNumber(e)).ToArray()), out int dataMinor);
                    this.Minor = dataMinor;

                    // Skips the major, the dot and the minor's digits as written, so "1.36-wave" and
                    // "1.05-wave" give Branch "-wave", dash included, and "1.36" gives "".
                    this.Branch = new string(FirmwareString.SkipWhile(e => e != '.').Skip(1).SkipWhile(e => char.IsNumber(e)).ToArray());

                }
                catch
                {
                    //Ignore -> No match - Can't update
                }

            }

            /// <summary>
            /// Simple constructor for the difference versions
            /// </summary>
            /// <param name="VersionString"></param>
            public FirmwareVersion(string VersionString, string BranchString)
            {
                //Parse Major
                try
                {
                    int.TryParse(VersionString.Split(new char[] { '.' }).First(), out int data);
                    this.Major = data;

                    int.TryParse(new string(VersionString.SkipWhile(e => e != '.').Skip(1).TakeWhile(e => char.IsNumber(e)).ToArray()), out int dataMinor);
                    this.Minor = dataMinor;

                    // The branch is taken as given rather than parsed, so GetLatestVersion can
                    // label the server's bare version number with the device's branch.
                    this.Branch = BranchString;
                }
                catch
                {
                    //Ignore - No match.
                }
            }

            public int Major { get; set; }
            public int Minor { get; set; }
            public string Branch { get; set; } = string.Empty; //By default nothing

            /// <summary>
            /// Compares major first, then minor; equal versions are not older. For example 1.36
            /// against 1.40 gives true, and 2.00 against 1.99 gives false. Branch equality is
            /// required only when IgnoreBranch is false.
            /// </summary>
            public bool IsOlderThan(FirmwareVersion other, bool IgnoreBranch = true)
            {

                return (Major < other.Major || Major == other.Major && Minor < other.Minor)
                    && (Branch == other.Branch || IgnoreBranch); //IgnoreBranch - Don't worry about the current branch -> Allow update to any (e.g. even dev, but only newer builds)

            }


        }

        #endregion

        /// <summary>
        /// Downloads the update list, picks the item named abpi_update whose version attribute
        /// equals the branch, and wraps its version text with that branch. Any failure falls
        /// through to the 0.00 result, including a missing item, where the null node makes .Value
        /// throw. IsOlderThan reports no current version with a non-negative major as older than
        /// that 0.00 result.
        /// </summary>
        private FirmwareVersion GetLatestVersion(string branch)
        {
            FirmwareVersion branchVersion = new FirmwareVersion("0.00");
            try
            {
                using (HttpClient http = new HttpClient { BaseAddress = new Uri(MesimedicalURI) })
                {

                    // .Result blocks the worker thread until the download finishes; a failed
                    // request surfaces as an exception caught below.
                    string TextXML = http.GetStringAsync(MesimedicalURI).Result;
                    XmlDocument doc = new XmlDocument();
                    // A null resolver keeps LoadXml from fetching external resources referenced by
                    // the document.
                    doc.XmlResolver = null;
                    doc.LoadXml(TextXML);

                    XPathNavigator nav = doc.CreateNavigator();

                    // For a device on "1.36-wave" the query is updates/item[@name="abpi_update"
                    // and @version="-wave"]/version; a device without a suffix looks for an item
                    // whose version attribute is empty.
                    return new FirmwareVersion(nav.SelectSingleNode($@"updates/item[@name=""abpi_update"" and @version=""{branch}""]/version").Value, branch);


                }


            }
            catch (Exception ex)
            {

            }

            return branchVersion;
        }

        /// <summary>
        /// Parses the device's version, looks up the latest server version on the same branch, and
        /// returns true only when the device's version is older. Any parse, network or lookup
        /// failure ends as false. For example, a device on "1.36-wave" with a server entry of 1.40
        /// for "-wave" gets true.
        /// </summary>
        public virtual bool IsUpdateAvailable(string swversion)
        {
            try
            {
                FirmwareVersion currentVersion = new FirmwareVersion(swversion);
                FirmwareVersion latestVersion = GetLatestVersion(currentVersion.Branch);

                try
                {
                    if (currentVersion.IsOlderThan(latestVersion))
                    {
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    return false;
                }

            }
            catch
            {
                //This is just so the above try can be "error free" or won't log firmware version parse errors (e.g. premature firmware version display)
            }

            //By default return false - No update available
            return false;
        }





        public virtual event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// SampleReceived, RawSampleReceived and DataReceived are raised from
        /// dataProcessor_DataReceived on the processor's background thread, not on the thread that
        /// called Connect.
        /// </summary>
        public virtual event EventHandler<MeasurementSample> SampleReceived;
        public virtual event EventHandler<RawSampleData> RawSampleReceived;
        public virtual event EventHandler<StringData> DataReceived;
        /// <summary>
        /// Forwarded from SerialDataProcessor.Error, with the processor as sender.
        /// </summary>
        public virtual event EventHandler Error;

        private bool deviceUpdateAvailable = false;

        /// <summary>
        /// Every array is indexed by the Channel value: 0 Arm, 1 LeftAnkle, 2 RightAnkle. adc0 to
        /// adc300 are the raw readings that adc2p maps to 0, 100, 200 and 300. Both builders in
        /// this class make Offset four zeros.
        /// </summary>
        public class CalibrationData
        {
            public int[] Offset;                 //! Measurement Offsets
            public float[] adc0;              //! Adc0 value for channel
            public float[] adc100;           //! Adc100 value for channel
            public float[] adc200;           //! Adc200 value for channel
            public float[] adc300;           //! Adc300 value for channel

            public CalibrationData() { }


        }

        public enum Channel { Arm, LeftAnkle, RightAnkle };

        /// <summary>
        /// Replaced on each connect by GetCalibrationData or GetDefaultCalibrationData. The
        /// constructor's instance has null arrays, so adc2p needs a successful connect first.
        /// </summary>
        public CalibrationData calibrationData;

        /// <summary>
        /// Public field behind Device; assigning it directly raises no PropertyChanged.
        /// </summary>
        public AbpiMdDevice device;

        /// <summary>
        /// Backing field that ConnectAsync writes without notification; the Connected property
        /// republishes it.
        /// </summary>
        private bool connected = false;
        public virtual AbpiMdDevice Device
        {
            get
            {
                return device;
            }
            set
            {
                device = value;
                NotifyPropertyChanged("Device");
            }
        }

        public virtual bool Connected
        {
            get
            {
                return this.connected;
            }

            set
            {
                connected = value;
                NotifyPropertyChanged("Connected");
            }
        }

        private bool synchronisingHistory;

        /// <summary>
        /// Disconnect clears it, both on a connected disconnect and when cancelling a running
        /// connect.
        /// </summary>
        public bool SynchronisingHistory
        {
            get
            {
                return this.synchronisingHistory;
            }
            set
            {
                synchronisingHistory = value;
                NotifyPropertyChanged("SynchronisingHistory");
            }
        }

        /// <summary>
        /// Walks the ports listed by ComList, echoes each one to the console, and returns a device
        /// for the first port flagged as ABPI without opening it; returns null when none is
        /// flagged.
        /// </summary>
        public static AbpiMdDevice DetectConnectedDevice()
        {
            ComList comPortObject = new ComList();

            foreach (COMPort port in comPortObject.getComPorts())
            {
                Console.Write("{0} {1} {2} {3} {4}\n", port.portName, port.portFriendly, port.instanceID, port.busReportedDeviceDesc, port.isABPI);
                if (port.isABPI)
                {
                    return new AbpiMdDevice { SerialPort = port.portName };
                }
            }

            return null;
        }

        /// <summary>
        /// Stays null until ConnectAsync finds a device; every command method writes through it.
        /// </summary>
        private LoggingSerialPort serial;
        /// <summary>
        /// Rebuilt by each FinishConnecting; null before the first one.
        /// </summary>
        private SerialDataProcessor dataProcessor;
        private BackgroundWorker worker;
        private Boolean FirstConnect = false;
        private bool isConnecting = false;

        public AbpiMdConnector() { calibrationData = new CalibrationData(); }


        /// <summary>
        /// Pauses the processor's read loop so that the GETSN reply is read here rather than by the
        /// processor thread. Any line within the timeout counts as success. The pause is lifted on
        /// both paths, and ReadTimeout stays at 1000 ms afterwards.
        /// </summary>
        public virtual bool Ping()
        {
            if (!Connected)
            {
                return false;
            }

            dataProcessor.shouldPause = true;
            try
            {
                serial.WriteLine("GETSN");
                serial.ReadTimeout = 1000;
                serial.ReadLine();
                dataProcessor.shouldPause = false;
                return true;
            }
            catch (Exception ex)
            {
                dataProcessor.shouldPause = false;
                App.Log.Info("Ping error: " + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// The IsConnecting guard keeps a second worker from starting while one runs;
        /// FinishConnecting or a cancelling Disconnect clears it. firstConnect is stored even when
        /// the call is ignored.
        /// </summary>
        public virtual void Connect(bool firstConnect = false)
        {
            FirstConnect = firstConnect;
            if (!IsConnecting)
            {
                IsConnecting = true;
                worker = new BackgroundWorker();
                worker.WorkerSupportsCancellation = true;
                // ConnectAsync runs on a thread-pool thread; BackgroundWorker raises
                // RunWorkerCompleted on the caller's synchronization context when there is one,
                // such as the UI thread.
                worker.DoWork += new DoWorkEventHandler(this.ConnectAsync);
                worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(FinishConnecting);
                worker.RunWorkerAsync();
            }
        }

        public virtual bool IsConnecting
        {
            get { return this.isConnecting; }
            set
            {
                isConnecting = value;
                NotifyPropertyChanged("IsConnecting");
            }
        }

        /// <summary>
        /// Runs after every attempt, successful or not. After a failed attempt, StartAcquisition
        /// returns false and DiscardInBuffer throws on a null or closed port. The catch then logs a
        /// warning and Connected is not republished, while IsConnecting is cleared either way.
        /// </summary>
        public virtual void FinishConnecting(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                dataProcessor = new SerialDataProcessor(serial);
                dataProcessor.DataReceived += dataProcessor_DataReceived;
                dataProcessor.Error += (s, ev) => Error?.Invoke(s, ev);
                StartAcquisition();
                serial.DiscardInBuffer();
                // Reassigning the field's own value through the property raises PropertyChanged
                // for Connected on this thread.
                Connected = connected;
            }
            catch (Exception ex)
            {
                App.Log.Warn("Connection to the device failed.", ex);
            }
            IsConnecting = false;
        }

        /// <summary>
        /// Each early return leaves connected false and, past the open step, the port closed.
        /// </summary>
        public virtual void ConnectAsync(object sender, DoWorkEventArgs e)
        {
            // Raises the Device notification from the worker thread; when no port is flagged,
            // Device becomes null and the else branch ends the attempt.
            Device = AbpiMdConnector.DetectConnectedDevice();
            // When already connected, the attempt replaces Device and otherwise only clears
            // FirstConnect.
            if (Device != null && !Connected)
            {
                // The CRLF NewLine is used by both WriteLine and ReadLine, so commands end in CRLF
                // and replies are split on it.
                serial = new LoggingSerialPort(Device.SerialPort, 115200);
                serial.NewLine = "\r\n";
                serial.ReadTimeout = 2000;

                if (!serial.IsOpen)
                {
                    try
                    {
                        serial.Open();
                        // The base stream's finalizer will not run, so the stream is released only
                        // through Close or Dispose.
                        GC.SuppressFinalize(serial.BaseStream);
                    }
                    catch (Exception ex)
                    {
                        App.Log.Error("Serial connection could not be opened.", ex);
                        return;
                    }
                }


                // Drains any stream the device is already sending. Each line read within the 2000
                // ms timeout counts as traffic, and the rest of the buffer is discarded. The first
                // read that throws, for example after 2 s of silence, ends the loop as clear,
                // while a device that keeps sending for 70 s aborts the attempt.
                bool signal_present = false;
                DateTime start = DateTime.Now;
                double timeout_appropriate = 70;
                bool WasSignalClear = false;
                while ((DateTime.Now - start).TotalSeconds < timeout_appropriate && !WasSignalClear)
                {
                    try
                    {
                        serial.ReadLine();
                        serial.DiscardInBuffer();
                        signal_present = true;
                        App.Log.Info("Waiting for false signal.");
                    }
                    catch
                    {
                        App.Log.Info("No signal received, buffer clear.");
                        WasSignalClear = true;
                    }
                }

                if (!WasSignalClear)
                {
                    App.Log.Info("Could not free buffer in 70 seconds, aborting.");
                    serial.Close();
                    return;
                }

                // Devices from 1.36 up are polled with GETSTATUS until they report IDLE (2), for
                // up to 60 s. One GetState call can itself wait 30 s, so a call begun at 59 s can
                // stretch the wait to about 89 s.
                if (IsVersionCheckCompatible(MinimumSWVersionForGetState))
                {
                    // Wait for the device to finish first start
                    int state = -1;
                    DateTime first_start = DateTime.Now;
                    while (state != 2 && (DateTime.Now - first_start).TotalSeconds < 60)
                    {
                        state = GetState();
                        App.Log.Debug("State: " + state);
                    }
                    // MessageBox.Show is modal and is called on the worker thread, so the attempt
                    // waits there until the message is dismissed.
                    if(state != 2)
                    {
                        App.Log.Info(Localization.Get("CouldNotConnect"));
                        MessageBox.Show(Localization.Get("CouldNotConnect"));
                        serial.Close();
                        return;
                    }
                }
                else if (signal_present)
                {
                    // Older firmware that was sending data: waits until five more lines arrive or
                    // 60 s pass, ignoring read timeouts, then gives the device another 5 s.
                    int counter = 0;
                    int timeout = 60;
                    DateTime linesStart = DateTime.Now;
                    while ((DateTime.Now - linesStart).TotalSeconds < timeout && counter < 5)
                    {
                        try
                        {
                            serial.ReadLine();
                            counter++;
                        }
                        catch
                        {

                        }

                    }
                    System.Threading.Thread.Sleep(5000);
                }


                App.Log.Info("Signal was clear, sending serial request.");
                try
                {
                    // Short timeouts for the query phase: a missing GETSN reply throws after 1 s
                    // and ends in the catch below.
                    serial.ReadTimeout = 1000;
                    serial.WriteTimeout = 2000;
                    serial.WriteLine("GETSN");
                    App.Log.Debug("-> GETSN");
                    String sn = serial.ReadLine();
                    // The first line after GETSN is taken as the serial number without checking
                    // its format.
                    Device.SerialNumber = sn;
                    App.Log.Info("Serial number: " + sn);

                    serial.WriteLine("SWVERSION");
                    App.Log.Debug("-> SWVERSION");
                    String swv;
                    try
                    {
                        swv = serial.ReadLine();
                    }
                    catch (TimeoutException ex)
                    {
                        // there are firmware versions that don't respond to SWVERSION, assume it is 0.00 then.
                        App.Log.Warn("Timeout caught. Device is likely using a very old version of firmware.");
                        swv = "0.00";
                    }
                    App.Log.Info("Software version: " + swv);
                    // SoftwareVersion is static and shared by every device object;
                    // SerialDataProcessor.DoJob reads it to choose byte-wise reading when it is
                    // "0.00".
                    AbpiMdDevice.SoftwareVersion = swv;

                    // Runs the update-server request synchronously on the worker thread.
                    DeviceUpdateAvailable = IsUpdateAvailable(AbpiMdDevice.SoftwareVersion);

                    // Case-insensitive: "1.36-Wave" and "1.36-wave" both set Wave.
                    if (AbpiMdDevice.SoftwareVersion.ToLower().IndexOf("wave") != -1)
                    {
                        Device.Wave = true;
                    }
                    else
                    {
                        Device.Wave = false;
                    }

                    // Sends SWVERSION again and consumes the reply; version 1.2 and later are
                    // asked for GETCALI, older ones get the fixed table.
                    if (IsVersionCheckCompatible(MinimumSWVersionForGetCaliXChannel))
                    {
                        calibrationData = GetCalibrationData(serial);
                    }
                    else
                    {
                        this.calibrationData = GetDefaultCalibrationData();
                    }

                    // Field only. The notification is raised in FinishConnecting. Without calibration
                    // data no sample can be converted, so the connect fails.
                    connected = calibrationData != null;
                }
                catch (Exception ex)
                {
                    // Any exception here leaves connected false, so the port is closed below.
                    App.Log.Warn("Connecting to the device failed.", ex);
                }
                // A failed connect releases the port, so that a later connect can open it again.
                if (!connected)
                {
                    serial.Close();
                }
            }
            else
            {
                FirstConnect = false;
                return;
            }
        }

        /// <summary>
        /// Sends GETCALI and expects three lines, one per channel in Channel order, each holding at
        /// least four space-separated numbers; column i of every line fills the array for
        /// calibration point i. For example, a first line "10 20 30 40" sets adc0[0]=10,
        /// adc100[0]=20, adc200[0]=30 and adc300[0]=40. A timeout, short line or unparsable number
        /// returns null, which fails the connect.
        /// </summary>
        public virtual CalibrationData GetCalibrationData(SerialPort serial)
        {
            try
            {
                // The parameter's static type is SerialPort, so these calls bind to the base
                // methods and bypass LoggingSerialPort.Log.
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

                var calibrationData = new CalibrationData();

                calibrationData.adc0 = new float[] { Single.Parse(vals1[0]), Single.Parse(vals2[0]), Single.Parse(vals3[0]) };
                calibrationData.adc100 = new float[] { Single.Parse(vals1[1]), Single.Parse(vals2[1]), Single.Parse(vals3[1]) };
                calibrationData.adc200 = new float[] { Single.Parse(vals1[2]), Single.Parse(vals2[2]), Single.Parse(vals3[2]) };
                calibrationData.adc300 = new float[] { Single.Parse(vals1[3]), Single.Parse(vals2[3]), Single.Parse(vals3[3]) };
                // Four zero offsets, so adc2p subtracts nothing.
                calibrationData.Offset = new int[4];
                return calibrationData;
            }
            catch (Exception ex)
            {
                App.Log.Warn("Could not retrieve calibration data. Returning null.", ex);
                return null;
            }

        }

        /// <summary>
        /// Fixed per-channel values in Channel order for firmware before 1.2, with zero offsets.
        /// </summary>
        public virtual CalibrationData GetDefaultCalibrationData()
        {
            var calibrationData = new CalibrationData();

            calibrationData.adc0 = new float[] { 8251, 8272, 8449 };
            calibrationData.adc100 = new float[] { 26740, 26799, 26952 };
            calibrationData.adc200 = new float[] { 45217, 45183, 45398 };
            calibrationData.adc300 = new float[] { 63683, 63803, 63933 };
            calibrationData.Offset = new int[4];
            return calibrationData;
        }

        /// <summary>
        /// Closes and disposes the port without touching Connected or the processor; it needs the
        /// port to exist.
        /// </summary>
        public virtual void CloseSerial()
        {
            serial.Close();
            serial.Dispose();
            App.Log.Debug("AbpiMdConnector.CloseSerial: Serial closed.");
        }

        /// <summary>
        /// When connected, closing the port also ends the processor thread in line mode. Its next
        /// check of the closed port throws InvalidOperationException, which stops DoJob and raises
        /// Error, forwarded to this class's Error.
        /// </summary>
        public virtual void Disconnect()
        {
            if (Connected)
            {
                try
                {
                    if (serial.IsOpen)
                    {
                        serial.Close();
                    }
                }
                catch (Exception ex)
                {
                    App.Log.Warn("Failed to close serial.", ex);
                }

                Connected = false;

                SynchronisingHistory = false;
                Device.SerialNumber = null;
            }
            else
            {
                // CancelAsync only sets CancellationPending, which ConnectAsync does not read. A
                // running attempt therefore continues and FinishConnecting still follows, while
                // the flags are cleared here immediately.
                if (worker?.IsBusy == true)
                {
                    worker.CancelAsync();
                    IsConnecting = false;
                    Connected = false;
                    SynchronisingHistory = false;
                }
                try
                {
                    App.Log.Info("Trying to close serial.");
                    // serial is null if no device was ever found; the resulting exception is
                    // caught and logged like a close failure.
                    if (serial.IsOpen)
                    {
                        serial.Close();
                    }
                }
                catch (Exception ex)
                {
                    App.Log.Warn("Failed to close serial.", ex);
                }
            }
            DeviceUpdateAvailable = false;
        }

        /// <summary>
        /// Maps a raw reading to the 0–300 scale by linear interpolation between the channel's
        /// calibration points, after subtracting its offset. With adc0 1000, adc100 2000, adc200
        /// 3000, adc300 4000 and offset 0, a reading of 1500 gives 50, 2500 gives 150 and 4500
        /// gives 350. Readings outside the table extrapolate the nearest segment, so 500 gives -50.
        /// </summary>
        public virtual double adc2p(int intBin, Channel channel)
        {
            float adc = intBin;

            //Correct with offset
            adc -= calibrationData.Offset[(int)channel];

            if (adc < calibrationData.adc100[(int)channel])
            {
                return ((adc - calibrationData.adc0[(int)channel]) * 100d) / (calibrationData.adc100[(int)channel] - calibrationData.adc0[(int)channel]);
            }
            if (adc < calibrationData.adc200[(int)channel])
            {
                return ((adc - calibrationData.adc100[(int)channel]) * 100d) / (calibrationData.adc200[(int)channel] - calibrationData.adc100[(int)channel]) + 100;
            }
            return ((adc - calibrationData.adc200[(int)channel]) * 100d) / (calibrationData.adc300[(int)channel] - calibrationData.adc200[(int)channel]) + 200;
        }

        /// <summary>
        /// Needs a prior successful connect; sends AACQ and then starts the processor's read
        /// thread.
        /// </summary>
        public virtual bool StartAcquisition()
        {
            if (!Connected)
            {
                return false;
            }

            AcquisitionActive = true;
            serial.WriteLine("AACQ");
            App.Log.Debug("-> AACQ");
            dataProcessor.Start();

            return true;
        }

        /// <summary>
        /// Stop only clears the processor's flag; its thread finishes the current pass before
        /// leaving.
        /// </summary>
        public virtual void StopAcquisition()
        {
            dataProcessor.Stop();
            AcquisitionActive = false;

        }

        /// <summary>
        /// Unlike StartAcquisition, sends no AACQ and does not check Connected.
        /// </summary>
        public virtual void RestartAcquisition()
        {
            dataProcessor.Stop();
            dataProcessor.Start();
        }

        /// <summary>
        /// Only writes HISTORY and returns true once it is written; any reply is read by the
        /// processor thread and arrives through dataProcessor_DataReceived.
        /// </summary>
        public virtual bool Synchronize()
        {
            try
            {
                serial.WriteLine("HISTORY");
                App.Log.Debug("-> HISTORY");
                return true;
            }
            catch (Exception ex)
            {
                App.Log.Error("Could not synchronize history.", ex);
                return false;
            }
        }

        /// <summary>
        /// Sends whole seconds since the Unix epoch between asterisks, with fractions truncated: a
        /// time 90.7 s past the epoch gives "SETTIME *90*".
        /// </summary>
        public virtual bool SendTime(DateTime time)
        {
            try
            {
                var command = "SETTIME *" + (int)time.Subtract(new DateTime(1970, 1, 1)).TotalSeconds + "*";
                serial.WriteLine(command);
                App.Log.Debug("-> " + command);
                return true;
            }
            catch (Exception ex)
            {
                App.Log.Warn("Could not send time to device.", ex);
                return false;
            }
        }

        // returns: -1 => error, 1 => working, 2 => idle
        public virtual int GetState()
        {
            // Reads lines for up to 30 s after GETSTATUS and returns on the first that starts with
            // WORKING or IDLE, after a 500 ms pause. Other lines are skipped with the same pause,
            // and read errors are logged and retried. Reaching the timeout returns -1, as does a
            // failed write.
            try
            {
                var command = "GETSTATUS";
                serial.WriteLine(command);
                App.Log.Debug("-> " + command);

                DateTime start = DateTime.Now;
                double timeout = 30;
                int state = -1;
                while ((DateTime.Now - start).TotalSeconds < timeout)
                {
                    try
                    {
                        // A port found closed is reopened before each read.
                        if (!serial.IsOpen)
                        {
                            serial.Open();
                        }
                        string line = serial.ReadLine();

                        if (line.StartsWith("WORKING"))
                        {
                            System.Threading.Thread.Sleep(500);
                            state = 1;
                            return state;
                        }

                        if (line.StartsWith("IDLE"))
                        {
                            System.Threading.Thread.Sleep(500);
                            state = 2;
                            return state;
                        }
                        System.Threading.Thread.Sleep(500);
                    }
                    catch (Exception ex)
                    {
                        App.Log.Warn("Fetching state failed", ex);
                    }
                }
                return state;
            }
            catch
            {
                return -1; //to handle -> Can't get state, don't check state.
            }
        }

        /// <summary>
        /// Sends SWVERSION and reads replies for about 1 s, returning true on the first line whose
        /// first four characters parse (invariant culture) to at least the requested version;
        /// "1.36-wave" gives 1.36, which passes 1.2. Lower or non-numeric lines keep the loop
        /// reading, and a line shorter than four characters throws in Substring and is logged. A
        /// read already waiting can overrun the 1 s by the port's ReadTimeout.
        /// </summary>
        public virtual bool IsVersionCheckCompatible(double version)
        {
            try
            {
                var command = "SWVERSION";
                serial.WriteLine(command);
                App.Log.Debug("-> " + command);

                DateTime start = DateTime.Now;
                double timeout = 1;
                bool found = false;
                while ((DateTime.Now - start).TotalSeconds < timeout && !found)
                {
                    try
                    {
                        string line = serial.ReadLine();
                        float fwversion;
                        if (Single.TryParse(line.Substring(0, 4), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out fwversion))
                        {
                            if (fwversion >= version)
                            {
                                found = true;
                                break;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        App.Log.Warn("Checking version state threw an exception.", ex);
                    }
                }
                return found;
            }
            catch
            {
                return false; //to handle -> Can't get version (probably throws) -> Just retain compatibility.
            }
        }


        /// <summary>
        /// Runs on the processor thread, and DataReceived always gets the untrimmed text first.
        /// Lines containing fifteen consecutive digits anywhere become a MeasurementSample built
        /// with this connector; those starting 00, 01 or 02 are also raised as raw samples. Every
        /// other line goes only to RawSampleReceived; for example "001234567890123" raises both,
        /// "IDLE" only the raw event.
        /// </summary>
        public virtual void dataProcessor_DataReceived(String data)
        {
            serial.Log(data);
            App.Log.Debug("Input: " + data);

            DataReceived?.Invoke(this, new StringData { Data = data });

            data = data.Trim("\r\n ".ToCharArray());

            if (Regex.IsMatch(data, @"\d{15}"))
            {
                var sample = new MeasurementSample(data, this);
                SampleReceived?.Invoke(this, sample);
                if (data.StartsWith("00") || data.StartsWith("01") || data.StartsWith("02"))
                {
                    RawSampleReceived?.Invoke(this, new RawSampleData { Data = data });
                }
            }
            else
            {
                RawSampleReceived?.Invoke(this, new RawSampleData { Data = data });
            }
        }

        /// <summary>
        /// Raises the event on the calling thread; nothing here dispatches to the UI thread.
        /// </summary>
        public virtual void NotifyPropertyChanged(string property)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }

        /// <summary>
        /// GetState runs even when not connected; START is sent when connected and the state is
        /// anything but WORKING, including -1.
        /// </summary>
        public virtual void StartMeasurement()
        {
            //status request
            var status = GetState();
            if (Connected && status != 1)
            {
                serial.WriteLine("START");
            }
        }

        
    }
}
