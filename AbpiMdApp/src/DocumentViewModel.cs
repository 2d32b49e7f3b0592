/*
 * Holds what a rendered document needs (institution, patient, measurement values, pulse wave
 * velocities, physician, description and a logo path) and raises PropertyChanged so bound views
 * refresh. Institution and Patient forward their own change events under this model's property
 * names. Physician and Description are stored on the MeasurementData object rather than here, so
 * that object must exist before those properties are set. GetSampleModel builds a fully populated
 * instance for previewing the layout. The nested measurement class is plain data without
 * notifications, so replacing Measurement or editing its fields raises no event.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;

namespace AbpiMdApp
{
    /// <summary>
    /// Encapsulates a document's related properties allowing them to be easily accessed by other classes.
    /// </summary>
    public class DocumentViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing store for Physician and Description; replacing it with another object raises no
        /// change notification.
        /// </summary>
        public MeasurementData MeasurementData { get; set; }

        private PatientData patient;
        private InstitutionData institution;
        /// <summary>
        /// Defaults to a logo file in a SampleImages folder beside the executing assembly, so the
        /// path depends on where the assembly is loaded from.
        /// </summary>
        private string logoAbpi = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "SampleImages", "logoABPI.png");

        public DocumentViewModel()
        {
            Institution = new InstitutionData();
            // Parent gives the patient a reference back to this model.
            Patient = new PatientData { Parent = this };
            this.Measurement = new MeasurementDataViewModel();
            // MeasurementData is created before Physician and Description are assigned, because
            // their setters write into it and would hit a null reference otherwise.
            this.MeasurementData = new MeasurementData();
            Physician = "";
            Description = "";
        }

        /// <summary>
        /// Assignments to Institution, Patient, Physician, Description and LogoAbpi go through
        /// their setters, so notifications fire and subscriptions are made on the new objects.
        /// </summary>
        public static DocumentViewModel GetSampleModel()
        {
            var sampleModel = new DocumentViewModel();
			sampleModel.LogoAbpi = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "SampleImages", "logoABPI.png");

            // Each pressure array and the chart list hold three entries, matching the three-slot
            // arrays the nested constructor allocates.
            sampleModel.Measurement = new DocumentViewModel.MeasurementDataViewModel
            {
                BracialPressure = "120/80",
                HeartRate = "67",
                LeftABPI = "0.86",
                RightABPI = "0.92",
                Timestamp = DateTime.Now,
                SysPressureMeasurement = new string[] { "120", "115", "104" },
                DiaPressureMeasurement = new string[] { "80", "78", "73" },
                MeanPressureMeasurement = new string[] { "105", "100", "193" },
                ChartImages = new string[]{
                        Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), @"SampleImages\chartArm.png"),
                        Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), @"SampleImages\chartLeft.png"),
                        Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), @"SampleImages\chartRight.png")
                },
                DCBP = 102,
                SPAMP = 8
            };

            sampleModel.Institution = new InstitutionData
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
            };

            sampleModel.Patient = new PatientData
            {
                FirstName = "Kemo",
                LastName = "Demo",
                Address1 = "Slovenska cesta",
                Address2 = "Za blokom 10",
                Address3 = "1000 Ljubljana"
            };

            // MeasurementData is replaced before Physician and Description are set, so those
            // values land in the new object; reversing the order would discard them.
            sampleModel.MeasurementData = new MeasurementData();

            sampleModel.Physician = "Gregory House";
            sampleModel.Description = "Lorem ipsum dolor sit amet, consectetur adipiscing elit."
                                         + " Vivamus semper nulla id nibh scelerisque non "
                                         + " sagittis nibh tempus. \nVestibulum rhoncus pretium"
                                         + " semper. Nunc dapibus neque ut erat elementum ullamcorper."
                                         + " Vivamus elit nunc, molestie id placerat in, vehicula nec felis."
                                         + " Nunc rutrum, nunc at condimentum ullamcorper";

            return sampleModel;
        }


        public InstitutionData Institution
        {
            get { return institution; }
            // The value must not be null, since the setter subscribes to its PropertyChanged event
            // right after storing it.
            set
            {
                institution = value;
                NotifyPropertyChanged("Institution");
                // Any change inside the institution is re-raised under three names, so bindings
                // using any of them refresh.
                institution.PropertyChanged += (o, e) =>
                {
                    NotifyPropertyChanged("Institution");
                    NotifyPropertyChanged("InstitutionData");
                    NotifyPropertyChanged("SampleDocumentViewModel");
                };
            }
        }

        public PatientData Patient
        {
            get { return patient; }
            set
            {
                patient = value;
                NotifyPropertyChanged("Patient");
                // Inner patient changes are re-raised as PatientData, not Patient; only replacing
                // the whole object raises Patient.
                patient.PropertyChanged += (o, e) => NotifyPropertyChanged("PatientData");
            }
        }

        public class MeasurementDataViewModel
        {
            public MeasurementDataViewModel()
            {
                // Each array starts with three null slots, so indexes 0 to 2 are valid before
                // values are filled in.
                SysPressureMeasurement = new string[3];
                DiaPressureMeasurement = new string[3];
                MeanPressureMeasurement = new string[3];
                ChartImages = new string[3];
            }

            /// <summary>
            /// Brachial pressure string
            /// </summary>
            public string BracialPressure { get; set; }
            public string HeartRate { get; set; }
            public string LeftABPI { get; set; }
            public string RightABPI { get; set; }
            public DateTime Timestamp { get; set; }
            public bool Synchronized { get; set; }

            public int DCBP { get; set; }
            public int SPAMP { get; set; }

			public bool DisplayNoCharts { get; set; }

            public string[] SysPressureMeasurement { get; set; }
            public string[] DiaPressureMeasurement { get; set; }
            public string[] MeanPressureMeasurement { get; set; }
            public string[] ChartImages { get; set; }
        }

        public MeasurementDataViewModel Measurement { get; set; }

        /// <summary>
        /// Private auto-properties serve as backing storage for the notifying properties below;
        /// null means no value has been set.
        /// </summary>
        private double? _baPWV { get; set; }
        private double? _cfPWV { get; set; }
        public double? baPWV
        {
            get
            {
                return this._baPWV;
            }
            set
            {
                this._baPWV = value;
                NotifyPropertyChanged("baPWV");
            }
        }

        public double? cfPWV
        {
            get
            {
                return this._cfPWV;
            }
            set
            {
                this._cfPWV = value;
                NotifyPropertyChanged("cfPWV");
            }
        }

        public string Physician
        {
            get { return this.MeasurementData.Physician; }
            set
            {
                this.MeasurementData.Physician = value;
                NotifyPropertyChanged("Physician");
                // Once set, any change raised by MeasurementData is also reported as a Physician
                // change.
                this.MeasurementData.PropertyChanged += (o, e) => NotifyPropertyChanged("Physician");
            }
        }


        public string Description
        {
            get { return this.MeasurementData.Description; }
            set
            {
                this.MeasurementData.Description = value;
                // Here the subscription comes before the notification; afterwards any
                // MeasurementData change is also reported as a Description change.
                this.MeasurementData.PropertyChanged += (o, e) => NotifyPropertyChanged("Description");
                NotifyPropertyChanged("Description");
            }
        }

        public string LogoAbpi
        {
            get { return logoAbpi; }
            set
            {
                logoAbpi = value;
                NotifyPropertyChanged("LogoAbpi");
            }
        }

        /// <summary>
        /// The attribute targets the event's field, so subscribed handlers are left out of binary
        /// serialization of the model.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged only when at least one handler is subscribed; the name is a plain
        /// string and must match the property name exactly for bindings to react.
        /// </summary>
        internal void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
