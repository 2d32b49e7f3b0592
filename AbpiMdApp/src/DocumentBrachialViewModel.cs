/*
 * Holds the data behind a brachial measurement report: institution, patient, physician,
 * description and a nested measurement record. A factory fills all of these with fixed sample
 * values and with sample image paths located beside the running assembly. A second class, PWVData,
 * keeps an optional height and wave-velocity results. It is serializable by both the .NET
 * serializer and protobuf, and it raises change notifications, including for its two computed
 * flags.
 */
using System;
using System.IO;
using System.Reflection;

namespace AbpiMdApp
{
    public class DocumentBrachialViewModel : DocumentViewModel, global::System.ComponentModel.INotifyPropertyChanged
    {
        private readonly PatientData patient;
        /// <summary>
        /// Built from the directory of the executing assembly, so the image is expected in a
        /// SampleImages folder beside it.
        /// </summary>
        private readonly string logoAbpi =
            Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)
            + @"\SampleImages\" + "logoABPI.png";

        /// <summary>
        /// Gives every section an empty object or an empty string, so none of these members is null
        /// on a new document.
        /// </summary>
        public DocumentBrachialViewModel()
            : base()
        {
            this.Institution = new InstitutionData();
            // The patient gets this document as Parent. The patient set by the sample factory's
            // initializer replaces this one and has no Parent.
            this.Patient = new PatientData() { Parent = this };
            this.Measurement = new MeasurementDataBrachialViewModel();
            this.MeasurementData = new MeasurementData();
            this.Physician = "";
            this.Description = "";
        }

        public MeasurementDataBrachialViewModel Measurement
        {
            get;
            set;
        }

        public MeasurementDataBrachialViewModel BrachialMeasurement
        {
            get { return Measurement; }                             // this is done for reflection within reports, other getters are lower case ("brachialMeasurement")
            set { Measurement = value; }
        }

        /// <summary>
        /// The object initializer runs after the constructor, so each value here replaces the empty
        /// default set there. The chart image path points into the same SampleImages folder as the
        /// logo.
        /// </summary>
        public static DocumentBrachialViewModel GetSampleBrachialModel()
        {
            return new DocumentBrachialViewModel()
            {
                LogoAbpi = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)
                                              + @"\SampleImages\" + "logoABPI.png",
                Measurement = new MeasurementDataBrachialViewModel()
                {
                    BracialPressure = "120/80",
                    HeartRate = "67",
                    Timestamp = DateTime.Now,
                    SysPressureMeasurement = "120",
                    DiaPressureMeasurement = "80",
                    MeanPressureMeasurement = "105",
                    // make sure you have "chartArm.png" image in SampleImages folder (build action: Resource), BrachialMeasurement.png is used instead of ChartImages when generate measurement report on the spot (not when export measurement)
                    ChartImages = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)
                                              + @"\SampleImages\" + "chartArm.png",
                    DCBP = 102,
                    SPAMP = 8
                },
                Institution = new InstitutionData()
                {
                    Title = Localization.Get("InstitutionName"),
                    Address1 = Localization.Get("Address"),
                    Address2 = "",
                    Address3 = "1000 City",
                    Email = "your@address.com",
                    Web = "http://www.website.com",
                    Phone = "080 1234",
                    Fax = "080 1234",
                    Logo = string.Empty
                },
                Patient =
                new PatientData()
                {
                    FirstName = "Kemo",
                    LastName = "Demo",
                    Address1 = "Slovenska cesta",
                    Address2 = "Za blokom 10",
                    Address3 = "1000 Ljubljana",
                },
                MeasurementData = new MeasurementData(),
                Physician = "Gregory House",
                Description = "Lorem ipsum dolor sit amet, consectetur adipiscing elit. Vivamus semper nulla id nibh scelerisque non " +
                              " sagittis nibh tempus. \nVestibulum rhoncus pretium semper. Nunc dapibus neque ut erat elementum ullamcorper. " +
                              "Vivamus elit nunc, molestie id placerat in, vehicula nec felis. Nunc rutrum, nunc at condimentum ullamcorper"
            };
        }

        /// <summary>
        /// Plain record with no change notification, so a bound view is not refreshed when a
        /// property is set after binding.
        /// </summary>
        public class MeasurementDataBrachialViewModel
        {
            /// <summary>
            /// Only the three pressure strings and the chart string get empty defaults.
            /// BracialPressure and HeartRate stay null, Timestamp stays DateTime.MinValue, and the
            /// two integers stay 0.
            /// </summary>
            public MeasurementDataBrachialViewModel()
            {
                SysPressureMeasurement = string.Empty;
                DiaPressureMeasurement = string.Empty;
                MeanPressureMeasurement = string.Empty;
                ChartImages = string.Empty;
            }

            public string BracialPressure { get; set; }
            public string HeartRate { get; set; }
            public DateTime Timestamp { get; set; }
            public bool Synchronized { get; set; }
            public bool DisplayNoCharts { get; set; }

            public int DCBP { get; set; }
            public int SPAMP { get; set; }

            public string SysPressureMeasurement { get; set; }
            public string DiaPressureMeasurement { get; set; }
            public string MeanPressureMeasurement { get; set; }
            public string ChartImages { get; set; }
        }
    }

    // Not synchronized data
    [global::System.Serializable, ProtoBuf.ProtoContract]
    public class PWVData : global::System.ComponentModel.INotifyPropertyChanged
    {
        private double? height;
        private double? _PWVDistance;
        private double? _PWVValue;
        private double? _baPWVValue;
        private double? arterialAge;

        /// <summary>
        /// Protobuf identifies each member by this number, so renumbering breaks reading of data
        /// written earlier. Number 1 is not used in this class.
        /// </summary>
        [ProtoBuf.ProtoMember(2, IsRequired = false)]
        public double? Height
        {
            get { return height; }
            // Height also notifies HasValidRequiredInputs, because that flag is computed from
            // Height and has no setter of its own.
            set { height = value; NotifyPropertyChanged("Height"); NotifyPropertyChanged("HasValidRequiredInputs"); }
        }

        [ProtoBuf.ProtoMember(3, IsRequired = false)]
        public double? PWVDistance
        {
            get { return _PWVDistance; }
            set { _PWVDistance = value; NotifyPropertyChanged("PWVDistance"); }
        }

        [ProtoBuf.ProtoMember(4, IsRequired = false)]
        public double? PWVValue
        {
            get { return _PWVValue; }
            // The same applies to HasValue, which depends only on PWVValue.
            set { _PWVValue = value; NotifyPropertyChanged("PWVValue"); NotifyPropertyChanged("HasValue"); }

        }

        [ProtoBuf.ProtoMember(5, IsRequired = false)]
        public double? baPWVValue
        {
            get { return _baPWVValue; }
            set { _baPWVValue = value; NotifyPropertyChanged("baPWVValue"); }
        }

        [ProtoBuf.ProtoMember(6, IsRequired = false)]
        public double? ArterialAge
        {
            get { return arterialAge; }
            set { arterialAge = value; NotifyPropertyChanged("ArterialAge"); }
        }

        /// <summary>
        /// True only for a height strictly between 20 and 250. For example, 175 gives true, while
        /// null, 20 or 250 give false.
        /// </summary>
        public bool HasValidRequiredInputs { get => Height != null && Height > 20 && Height < 250; }
        public bool HasValue { get => _PWVValue != null; }

        /// <summary>
        /// NonSerialized on the backing field keeps subscribers out of binary serialization.
        /// Protobuf skips the event because it has no ProtoMember.
        /// </summary>
        [field: NonSerialized]
        public event global::System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null) PropertyChanged(this, new global::System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }
}
