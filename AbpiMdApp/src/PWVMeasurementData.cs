/*
 * Holds one recorded PWV measurement with the same samples, pressures, ABPI values, patient and
 * sync fields as the DCBP record, plus a PWVData result object. Samples come in through
 * AddMeasurementSample. FilteredPoints turns them into the series PWV is computed from: a plain
 * copy when Synchronized is set, and otherwise a detrended window bounded by DeflationStartSample
 * and DeflationEndSample. CanCalculatePWV gates the calculation on that series, the brachial-only
 * flag and the ABPI values, and CalculatePWV writes height and results into PWVData.
 * FilteredPoints is cached, so Synchronized and the deflation bounds must be set before its first
 * read.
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
    public class PWVMeasurementData : INotifyPropertyChanged
    {
        /// <summary>
        /// The backing field is excluded from runtime serialization, so subscribers are not stored
        /// with the record.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        private BloodPressure endBrachialPressure;
        private BloodPressure endLeftAnklePressure;
        private BloodPressure endRightAnklePressure;
        private int heartRate;
        private float leftAbpi;
        /// <summary>
        /// Starts at Int32.MaxValue, so a record whose Index was never assigned holds the largest
        /// int.
        /// </summary>
        private int index = Int32.MaxValue;
        private float rightAbpi;
        private PatientData patient;
        private ErrorData measurementErrors;
        private bool isBrachialOnly;
        /// <summary>
        /// Cache behind FilteredPoints; a null or empty list counts as missing and is rebuilt on
        /// the next read.
        /// </summary>
        private List<MeasurementSample> filteredPoints;
        private string description;
        private string physician;
        private NewTestRequestObject inputRequest;
        private bool hasBeenGDTSynced;
        private bool uploadedTomRECORDS;
        private Guid? ownerId;
        private Guid? id;
        /// <summary>
        /// Backing field for PWVData; it stays null until the property is first read or assigned.
        /// </summary>
        private PWVData _PWVData;

        /// <summary>
        /// Unlike the DCBP record this sets no -101 sentinels. Setters fire before any handler can
        /// attach, and each instance gets a fresh Id.
        /// </summary>
        public PWVMeasurementData() 
        {
            MeasurementPoints = new BindingList<MeasurementSample>();
            EndBrachialPressure = new BloodPressure();
            EndLeftAnklePressure = new BloodPressure();
            EndRightAnklePressure = new BloodPressure();
            patient = new PatientData();
            MeasurementErrors = new ErrorData {BrachialError = 0, LeftAnkleError = 0, RightAnkleError = 0};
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
        /// How a read resolves: if Synchronized and the cache is empty, it returns a copy of
        /// MeasurementPoints. If Synchronized and the cache is filled, it falls through and returns
        /// the cache. Otherwise a null or empty cache is rebuilt as a detrended window. An empty
        /// result is stored but still counts as missing, so every read repeats the work until the
        /// bounds give a non-empty window.
        /// </summary>
        public List<MeasurementSample> FilteredPoints
        {
            get
            {
                if (Synchronized)
                {
                    if (filteredPoints == null || (filteredPoints?.Count ?? 0) == 0 )
                    {
                        filteredPoints = MeasurementPoints.ToList();
                        return filteredPoints;
                    }
                }
                if (filteredPoints == null || (filteredPoints?.Count ?? 0) == 0 )
                {
                    // With DeflationStartSample 1000 and DeflationEndSample 2000 this skips 1300
                    // samples and takes 900, covering samples 1300 to 2199. A span of 100 or less
                    // yields an empty window.
                    var toFilter = MeasurementPoints.Skip(DeflationStartSample + 300).Take(DeflationEndSample - DeflationStartSample - 100).ToList();
                    // The channels are detrended separately and then indexed by the brachial
                    // count, so all three results must have equal length.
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
                return filteredPoints;
            }
            set
            {
                // Assignment rebuilds the list from MeasurementPoints and the deflation bounds. A
                // Synchronized record always takes the raw copy, as the getter does; any other
                // record is windowed and detrended.
                if (Synchronized)
                {
                    // The copy is a snapshot, so samples added to MeasurementPoints later do not
                    // appear in it.
                    filteredPoints = MeasurementPoints.ToList();
                    // The filtered count feeds CanCalculatePWV, so each rebuild tells bindings to
                    // read it again.
                    NotifyPropertyChanged(nameof(CanCalculatePWV));
                    return; 
                }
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
                NotifyPropertyChanged(nameof(CanCalculatePWV));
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
        /// The getter swaps a null field for a new PatientData without a notice, so a read never
        /// yields null.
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
        /// Returns the last sample or the default when empty. It is derived, so its notice comes
        /// from AddMeasurementSample.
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
        /// Also raises the notice for HasNotBeenGDTSynced, whose value is computed from this flag.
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
        /// The getter creates an empty PWVData on first read without a notice, so CalculatePWV can
        /// write into it directly. Assigning null only defers that creation.
        /// </summary>
        [ProtoMember(27, IsRequired = false)]
        public PWVData PWVData
        {
            get
            {
                if (_PWVData == null)
                {
                    _PWVData = new PWVData();
                }
                return _PWVData;
            }
            set
            {
               
                _PWVData = value;
                NotifyPropertyChanged(nameof(PWVData));
            }
        }

        #region Outcomes

        /// <summary>
        /// Reading this also reads FilteredPoints, which can compute and cache the series. It is
        /// true only for a record that is not brachial-only, has at least 410 filtered samples and
        /// has at least one ABPI of 0.9 or more. Left 0.85, right 0.95 and 500 samples give true;
        /// both values below 0.9 give false at any count.
        /// </summary>
        public bool CanCalculatePWV =>  !IsBrachialOnly && FilteredPoints.Count >= 410 && (leftAbpi >= 0.9 || rightAbpi >= 0.9);

        /// <summary>
        /// Runs only when Locks.CheckCredentials for PWV_USB returns true; otherwise PWVData is
        /// left unchanged. Height is stored first because both result formulas read it back through
        /// PWVData.Height.Value, and a single GetMinMedianDelays result feeds both GetFenleNex and
        /// GetbaPWV.
        /// </summary>
        public void CalculatePWV(double Height)
        {
            //Check lock
            if (Locks.CheckCredentials(Locks.LockType.PWV_USB, null))
            {
                    PWVData.Height = Height;
                    // All three arrays are projected from the same cached FilteredPoints list, so
                    // they line up sample for sample.
                    var results = PWVMath.GetMinMedianDelays(FilteredPoints.Select(f => f.BrachialPressure).ToArray(),
                        FilteredPoints.Select(f => f.LeftAnklePressure).ToArray(), FilteredPoints.Select(f => f.RightAnklePressure).ToArray());
                    PWVData.PWVValue = PWVMath.GetFenleNex(results, PWVData.Height.Value);
                    PWVData.baPWVValue = PWVMath.GetbaPWV(results.MinMedianDelay, PWVData.Height.Value);
            }
        }

        #endregion

        /// <summary>
        /// Raises notices for CurrentSample and CanCalculatePWV. A filled FilteredPoints cache is
        /// not rebuilt here, so the count CanCalculatePWV sees changes only once the cache is
        /// rebuilt.
        /// </summary>
        public void AddMeasurementSample(MeasurementSample sample)
        {
            MeasurementPoints.Add(sample);
            NotifyPropertyChanged(nameof(CurrentSample));
            NotifyPropertyChanged(nameof(CanCalculatePWV));
        }

        public void NotifyPropertyChanged(string property)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }

        /// <summary>
        /// Takes the exact deflation span of the raw brachial channel without detrending. Start
        /// 1000 and end 2000 give 1000 floats, and an end not above start gives an empty array.
        /// </summary>
        public float[] GetArmDeflationRawValues() => MeasurementPoints.Skip(DeflationStartSample)
            .Take(DeflationEndSample - DeflationStartSample).Select(e => (float) e.RawBrachialPressure).ToArray();
    }
}
