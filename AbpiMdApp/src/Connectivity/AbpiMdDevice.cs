using System.ComponentModel;

namespace AbpiMdApp.Connectivity
{
    /// <summary>
    /// Wraps the ABPI_MD device.
    /// </summary>
    public class AbpiMdDevice : INotifyPropertyChanged
    {
        /// <summary>
        /// Gets or sets the serial number (as sent to the computer over the serial connection).
        /// </summary>
        private string serialNumber;
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets or sets the serial number.
        /// </summary>
        public string SerialNumber
        {
            get
            {
                return serialNumber;
            }

            // Raises PropertyChanged on every set, even when the value is unchanged.
            set
            {
                serialNumber = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("SerialNumber"));
                }
            }
        }
        /// <summary>
        /// Gets or sets the serial port the device was detected on.
        /// </summary>
        public string SerialPort
        {
            get;
            set;
        }

        /// <summary>
        /// Static, so one value is shared by all AbpiMdDevice instances. It is set on connect, and
        /// changes raise no PropertyChanged.
        /// </summary>
        static private string softwareVersion;
        /// <summary>
        /// Gets or sets the software version flashed on the device
        /// </summary>
        public static string SoftwareVersion {
            get { return softwareVersion; }
            set { softwareVersion = value; }
        }
        /// <summary>
        /// Changes to Wave raise no PropertyChanged either.
        /// </summary>
        private bool wave;
        public bool Wave {
            get { return wave; }
            set { wave = value; }
        }
    }
}
