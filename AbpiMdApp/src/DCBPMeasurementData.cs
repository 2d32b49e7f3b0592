/*
 * Holds one recorded DCBP measurement: the raw sample stream, the deflation window bounds, end
 * pressures, ABPI values, patient and request data, and sync and upload flags, all serialized by
 * protobuf-net under fixed member numbers. Samples arrive through AddMeasurementSample into
 * MeasurementPoints. FilteredPoints later cuts a window out of them using DeflationStartSample and
 * DeflationEndSample and detrends each pressure channel. That result is cached on first read, so
 * the deflation bounds and samples must be in place before FilteredPoints is first read. Most
 * setters raise PropertyChanged through NotifyPropertyChanged so bound views refresh.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using TALBEZA;
using GDTParser.V21;
using ProtoBuf;

namespace AbpiMdApp
{
    [ProtoContract]
    [Serializable]
    public class DCBPMeasurementData : INotifyPropertyChanged
    {
        /// <summary>
        /// The field target puts NonSerialized on the event's backing field, so runtime
        /// serialization of this [Serializable] object leaves the subscribers out.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        private BloodPressure endBrachialPressure;
        private BloodPressure endLeftAnklePressure;
        private BloodPressure endRightAnklePressure;
        private int heartRate;
        private float leftAbpi;
        /// <summary>
        /// Starts at Int32.MaxValue, so a record whose Index was never set holds the largest int
        /// rather than zero.
        /// </summary>
        private int index = Int32.MaxValue;
        private float rightAbpi;
        private PatientData patient;
        private ErrorData measurementErrors;
        private bool isBrachialOnly;
        /// <summary>
        /// Cache behind FilteredPoints; it is null until the first read or assignment, and it is
        /// not cleared when MeasurementPoints or the deflation bounds change.
        /// </summary>
        private List<MeasurementSample> filteredPoints;
        private string description;
        private string physician;
        private NewTestRequestObject inputRequest;
        private bool hasBeenGDTSynced;
        private bool uploadedTomRECORDS;
        private Guid? ownerId;
        private Guid? id;
        private int dcbp;
        private int spamp;

        /// <summary>
        /// Most members are assigned through their setters, which raise PropertyChanged, but no
        /// handler can be attached yet, so nothing is notified; Patient goes straight to its field.
        /// Each new instance gets a fresh Id, which deserialization can replace through member 26.
        /// </summary>
        public DCBPMeasurementData()
        {
            MeasurementPoints = new BindingList<MeasurementSample>();
            EndBrachialPressure = new BloodPressure();
            EndLeftAnklePressure = new BloodPressure();
            EndRightAnklePressure = new BloodPressure();
            patient = new PatientData();
            DCBP = -101; // To specify it's either not measured or not calculated
            SPAMP = -101; // To specify it's either not measured or not calculated

            MeasurementErrors = new ErrorData { BrachialError = 0, LeftAnkleError = 0, RightAnkleError = 0 };
            IsBrachialOnly = false;
            Description = "";
            Physician = "";
            id = Guid.NewGuid();
        }

        [ProtoMember(1)]
        public DateTime MeasureStart { get; set; }
        [ProtoMember(2)]
        public DateTime MeasureEnd { get; set; }
        [ProtoMember(3)]
        public BindingList<MeasurementSample> MeasurementPoints { get; set; }

        /// <summary>
        /// A read returns the cached detrended window and computes it only while the cache is null.
        /// Later changes to MeasurementPoints or the deflation bounds are not seen until the
        /// property is assigned.
        /// </summary>
        public List<MeasurementSample> FilteredPoints
        {
            get
            {
                if (filteredPoints == null)
                {
                    // The window skips 300 samples past DeflationStartSample and takes
                    // DeflationEndSample minus DeflationStartSample minus 100. With start 1000 and
                    // end 2000 it skips 1300 and takes 900, covering samples 1300 to 2199. A span
                    // of 100 or less gives Take a zero or negative count, and the list comes out
                    // empty.
                    var toFilter = MeasurementPoints.Skip(DeflationStartSample + 300).Take(DeflationEndSample - DeflationStartSample - 100).ToList();
                    // Each channel is detrended on its own. The loop below indexes the left and
                    // right results by the brachial count, so the three lists must be equally
                    // long.
                    var brachDetrended = TrendRemover.RemoveTrend(toFilter.Select(e => e.BrachialPressure).ToList());
                    var leftDetrended = TrendRemover.RemoveTrend(toFilter.Select(e => e.LeftAnklePressure).ToList());
                    var rightDetrended = TrendRemover.RemoveTrend(toFilter.Select(e => e.RightAnklePressure).ToList());
                    var detrended = new List<MeasurementSample>();
                    for (var i = 0; i < brachDetrended.Count; i++)
                    {
                        // Only the three pressures are set; every other member of the new sample
                        // keeps what MeasurementSample's constructor gives it.
                        detrended.Add(new MeasurementSample()
                        {
                            BrachialPressure = brachDetrended[i],
                            LeftAnklePressure = leftDetrended[i],
                            RightAnklePressure = rightDetrended[i]
                        });
                    }

                    filteredPoints = detrended;
                }
                return filteredPoints;
            }
            // The incoming value is not stored. Any assignment, null included, rebuilds the cache
            // from MeasurementPoints and the current deflation bounds exactly as the getter does,
            // so assigning is how the window is refreshed.
            set
            {
                var toFilter = MeasurementPoints.Skip(DeflationStartSample + 300).Take(DeflationEndSample - DeflationStartSample - 100).ToList();
                var brachDetrended = TrendRemover.RemoveTrend(toFilter.Select(e => e.BrachialPressure).ToList());
                var leftDetrended = TrendRemover.RemoveTrend(toFilter.Select(e => e.LeftAnklePressure).ToList());
                var rightDetrended = TrendRemover.RemoveTrend(toFilter.Select(e => e.RightAnklePressure).ToList());
                var detrended = new List<MeasurementSample>();
                for (var i = 0; i < brachDetrended.Count; i++)
                {
                    detrended.Add(new MeasurementSample()
                    {
                        BrachialPressure = brachDetrended[i],
                        LeftAnklePressure = leftDetrended[i],
                        RightAnklePressure = rightDetrended[i]
                    });
                }

                filteredPoints = detrended;
            }
        }
        [ProtoMember(4)]
        public string DeviceSerial { get; set; }
        [ProtoMember(5)]
        public bool UploadedToCloud { get; set; }
        [ProtoMember(6)]
        public BloodPressure EndBrachialPressure
        {
            get => endBrachialPressure;
            set
            {
                endBrachialPressure = value;
                NotifyPropertyChanged(nameof(EndBrachialPressure));
            }
        }
        [ProtoMember(7)]
        public BloodPressure EndLeftAnklePressure
        {
            get => endLeftAnklePressure;
            set
            {
                endLeftAnklePressure = value;
                NotifyPropertyChanged(nameof(EndLeftAnklePressure));
            }
        }
        [ProtoMember(8)]
        public BloodPressure EndRightAnklePressure
        {
            get => endRightAnklePressure;
            set
            {
                endRightAnklePressure = value;
                NotifyPropertyChanged(nameof(EndRightAnklePressure));
            }
        }
        [ProtoMember(9)]
        public int HeartRate
        {
            get => heartRate;
            set
            {
                heartRate = value;
                NotifyPropertyChanged(nameof(HeartRate));
            }
        }
        [ProtoMember(10)]
        public float LeftAbpi
        {
            get => leftAbpi;
            set { leftAbpi = value;
                NotifyPropertyChanged(nameof(LeftAbpi));
            }
        }

        [ProtoMember(11)]
        public float RightAbpi
        {
            get => rightAbpi;
            set { rightAbpi = value;
                NotifyPropertyChanged(nameof(RightAbpi));
            }
        }
        [ProtoMember(12)]
        public int DeflationStartSample { get; set; }
        [ProtoMember(13)]
        public int DeflationEndSample { get; set; }
        /// <summary>
        /// The getter replaces a null field with a new PatientData without raising PropertyChanged.
        /// Readers therefore never get null, even after Patient is set to null or a stored record
        /// lacks it.
        /// </summary>
        [ProtoMember(14)]
        public PatientData Patient
        {
            get
            {
                if (patient == null)
                {
                    patient = new PatientData();
                }
                return patient;
            }
            set
            {
                patient = value;
                NotifyPropertyChanged(nameof(Patient));
            }
        }
        /// <summary>
        /// Returns the last sample in MeasurementPoints, or the default when none exist. Its value
        /// is derived, so only AddMeasurementSample raises its notice; samples added to
        /// MeasurementPoints directly do not.
        /// </summary>
        [ProtoMember(15)]
        public MeasurementSample CurrentSample => MeasurementPoints.LastOrDefault();
        [ProtoMember(16)]
        public bool Synchronized { get; set; }
        [ProtoMember(17)]
        public bool DisplayNoCharts { get; set; }
        [ProtoMember(18)]
        public ErrorData MeasurementErrors
        {
            get => measurementErrors;
            set
            {
                measurementErrors = value;
                NotifyPropertyChanged(nameof(MeasurementErrors));
            }
        }
        [ProtoMember(19)]
        public bool IsBrachialOnly
        {
            get => isBrachialOnly;
            set
            {
                isBrachialOnly = value;
                NotifyPropertyChanged(nameof(IsBrachialOnly));
            }
        }
        [ProtoMember(20)]
        public string Description
        {
            get => description;
            set
            {
                description = value;
                NotifyPropertyChanged(nameof(Description));
            }
        }
        [ProtoMember(21)]
        public string Physician
        {
            get => physician;
            set
            {
                physician = value;
                NotifyPropertyChanged(nameof(Physician));
            }
        }
        [ProtoMember(22, IsRequired = false)]
        public NewTestRequestObject InputRequest
        {
            get => inputRequest;
            set
            {
                inputRequest = value;
                NotifyPropertyChanged(nameof(InputRequest));
            }
        }
        /// <summary>
        /// Raises notices for both this flag and HasNotBeenGDTSynced, because the inverse is
        /// computed and has no setter of its own to raise one.
        /// </summary>
        [ProtoMember(23, IsRequired = false)]
        public bool HasBeenGDTSynced
        {
            get => hasBeenGDTSynced;
            set
            {
                hasBeenGDTSynced = value;
                NotifyPropertyChanged(nameof(HasBeenGDTSynced));
                NotifyPropertyChanged(nameof(HasNotBeenGDTSynced));
            }
        }
        /// <summary>
        /// This is not a protobuf member; it is derived from hasBeenGDTSynced on every read.
        /// </summary>
        public bool HasNotBeenGDTSynced => !hasBeenGDTSynced;

        [ProtoMember(24, IsRequired = false)] public bool UploadedTomRECORDS
        {
            get => uploadedTomRECORDS;
            set
            {
                uploadedTomRECORDS = value;
                NotifyPropertyChanged(nameof(UploadedTomRECORDS));
            }
        }
        [ProtoMember(25, IsRequired = false)]
        public Guid? OwnerId
        {
            get => ownerId;
            set
            {
                ownerId = value; NotifyPropertyChanged(nameof(OwnerId));
            }
        }
        [ProtoMember(26, IsRequired = false)]
        public Guid? Id
        {
            get => id;
            set
            {
                id = value;
                NotifyPropertyChanged(nameof(Id));
            }
        }
        [ProtoMember(227, IsRequired = false)]
        public int Index
        {
            get => index;
            set { index = value; NotifyPropertyChanged(nameof(Index)); }
        }
        /// <summary>
        /// IsRequired makes protobuf-net write the value even when it is zero, so a stored zero is
        /// read back as zero instead of leaving the -101 the constructor sets.
        /// </summary>
        [ProtoMember(100, IsRequired = true)]
        public int DCBP { 
            get => dcbp;
            set { 
                dcbp = value;
                NotifyPropertyChanged(nameof(DCBP));
            }
        }
        /// <summary>
        /// Serialized under the same IsRequired rule as DCBP and starts from the same -101.
        /// </summary>
        [ProtoMember(101, IsRequired = true)]
        public int SPAMP { 
            get => spamp;
            set { 
                spamp = value;
                NotifyPropertyChanged(nameof(SPAMP));
            }
        }



        /// <summary>
        /// Adding through this method raises the CurrentSample notice. It does not reset the
        /// FilteredPoints cache.
        /// </summary>
        public void AddMeasurementSample(MeasurementSample sample)
        {
            MeasurementPoints.Add(sample);
            NotifyPropertyChanged(nameof(CurrentSample));
        }

        /// <summary>
        /// Public so that callers can raise a notice for any name. With no subscribers, the
        /// null-conditional call does nothing.
        /// </summary>
        public void NotifyPropertyChanged(string property)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }
        
        /// <summary>
        /// Unlike FilteredPoints, this uses the exact deflation span of the raw brachial channel
        /// with no detrending. Start 1000 and end 2000 return samples 1000 to 1999 as 1000 floats,
        /// and an end not above start returns an empty array.
        /// </summary>
        public float[] GetArmDeflationRawValues() => MeasurementPoints.Skip(DeflationStartSample)
            .Take(DeflationEndSample - DeflationStartSample).Select(e => (float)e.RawBrachialPressure).ToArray();
    }
}
