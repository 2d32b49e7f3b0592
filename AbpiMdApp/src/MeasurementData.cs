/*
 * Holds one ankle-brachial measurement and everything derived from it: raw cuff samples, end
 * pressures, ABPI values, patient, error bits, and PWV, DCBP and SPAMP results. The object is
 * serialized both by protobuf and as [Serializable], and raises PropertyChanged so bound views
 * refresh. Samples arrive through AddMeasurementSample. FilteredPoints builds and caches a
 * detrended copy of the window between DeflationStartSample and DeflationEndSample, which
 * CanCalculatePWV and CalculatePWV read. CalculateDCBP hands pinned arrays of the raw brachial
 * deflation signal to DCBP.getDCBP, and both calculations save the object through DataSerializer.
 * The Brush properties turn results into traffic-light colours, and ErrorData expands per-cuff bit
 * fields into MeasurementErrors flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GDTParser.V21;
using System.Windows.Media;
using System.ComponentModel;
using System.Runtime.InteropServices;
using TALBEZA;
using static AbpiMdApp.ReportData;
using System.Runtime.CompilerServices;
using log4net;
using AbpiMdApp.Report;
using System.Windows.Media.Media3D;

namespace AbpiMdApp
{
    /// <summary>
    /// Protobuf reads saved data by these field numbers, so an existing number must not be reused
    /// or renumbered. ProtoInclude 1000 lets ReportMeasurementData instances round-trip as that
    /// subtype.
    /// </summary>
    [Serializable]
    [ProtoBuf.ProtoContract]
    [ProtoBuf.ProtoInclude(1000, typeof(Report.ReportMeasurementData))]
    public class MeasurementData : INotifyPropertyChanged
    {
        private BloodPressure endBrachialPressure;
        private BloodPressure endLeftAnklePressure;
        private BloodPressure endRightAnklePressure;
        private int heartRate;
        private float leftAbpi;
        private float rightAbpi;
        private PatientData patient;
        private ErrorData measurementErrors;
        private bool isBrachialOnly;
        private List<MeasurementSample> filteredPoints;
        private string description;
        private string physician;
        private NewTestRequestObject inputRequest;
        private bool hasBeenGDTSynced;
        private bool uploadedTomRECORDS;
        private Guid? ownerId;
        private Guid? id;
        private string reportFileName;
        private PWVData _PWVData;
        private int dcbp;
        private int spamp;
        /// <summary>
        /// Starts at int.MaxValue rather than 0, so an object whose Index was never assigned
        /// reports that value.
        /// </summary>
        private int index = int.MaxValue;

        /// <summary>
        /// The attribute targets the event's backing field, which keeps subscribers out of binary
        /// serialization.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        [ProtoBuf.ProtoMember(1)]
        public DateTime MeasureStart { get; set; }
        [ProtoBuf.ProtoMember(2)]
        public DateTime MeasureEnd { get; set; }
        [ProtoBuf.ProtoMember(3)]
        public BindingList<MeasurementSample> MeasurementPoints { get; set; }
        public List<MeasurementSample> FilteredPoints
        {
            get
            {
                // The result is cached in filteredPoints and rebuilt only when null or empty.
                // Samples added afterwards show up only after the setter runs. When Synchronized,
                // the raw samples are copied untrimmed and without detrending.
                if (Synchronized && (filteredPoints == null || filteredPoints?.Count == 0))
                {
                    filteredPoints = MeasurementPoints.ToList();
                    return filteredPoints;

                }
                if (filteredPoints == null || filteredPoints?.Count == 0)
                {
                    // Skips 300 samples past deflation start and takes end − start − 100 samples.
                    // For example, start 1000 and end 3000 give indexes 1300 to 3199, or fewer if
                    // the list is shorter. If end − start is under 100, the count is negative and
                    // the result is empty.
                    var TrimmedMeasurementPoints = MeasurementPoints.Skip(DeflationStartSample + 300).Take(DeflationEndSample - DeflationStartSample - 100).ToList();
                    // Each channel is detrended on its own. The loop below pairs the three lists
                    // by index, using BrachialPressure's count.
                    var BrachialPressure = TrendRemover.RemoveTrend(TrimmedMeasurementPoints.Select(e => e.BrachialPressure).ToList());
                    var LeftAnklePressure = TrendRemover.RemoveTrend(TrimmedMeasurementPoints.Select(e => e.LeftAnklePressure).ToList());
                    var RightAnklePressure = TrendRemover.RemoveTrend(TrimmedMeasurementPoints.Select(e => e.RightAnklePressure).ToList());
                    List<MeasurementSample> TempFilteredPoints = new List<MeasurementSample>();

                    for (int i = 0; i < BrachialPressure.Count; i++)
                    {
                        // Only the three pressure channels are copied into the new samples; no
                        // other property is set here.
                        TempFilteredPoints.Add(new MeasurementSample()
                        {
                            BrachialPressure = BrachialPressure[i],
                            LeftAnklePressure = LeftAnklePressure[i],
                            RightAnklePressure = RightAnklePressure[i]
                        });
                    }

                    filteredPoints = TempFilteredPoints;
                }
                return filteredPoints;
            }
            // Any assignment rebuilds the list from MeasurementPoints and raises CanCalculatePWV,
            // which depends on its count. When synchronized, the raw copy is taken, as in the
            // getter; otherwise the trimmed path below runs.
            set
            {
                if (Synchronized)
                {
                    filteredPoints = MeasurementPoints.ToList();
                    NotifyPropertyChanged("CanCalculatePWV");
                    return;
                }
                var TrimmedMeasurementPoints = MeasurementPoints.Skip(DeflationStartSample + 300).Take(DeflationEndSample - DeflationStartSample - 100).ToList();
                var BrachialPressure = TrendRemover.RemoveTrend(TrimmedMeasurementPoints.Select(e => e.BrachialPressure).ToList());
                var LeftAnklePressure = TrendRemover.RemoveTrend(TrimmedMeasurementPoints.Select(e => e.LeftAnklePressure).ToList());
                var RightAnklePressure = TrendRemover.RemoveTrend(TrimmedMeasurementPoints.Select(e => e.RightAnklePressure).ToList());
                List<MeasurementSample> TempFilteredPoints = new List<MeasurementSample>();

                for (int i = 0; i < BrachialPressure.Count; i++)
                {
                    TempFilteredPoints.Add(new MeasurementSample()
                    {
                        BrachialPressure = BrachialPressure[i],
                        LeftAnklePressure = LeftAnklePressure[i],
                        RightAnklePressure = RightAnklePressure[i]
                    });
                }

                filteredPoints = TempFilteredPoints;
                 NotifyPropertyChanged("CanCalculatePWV");
            }
        }
        [ProtoBuf.ProtoMember(4)]
        public string DeviceSerial { get; set; }
        [ProtoBuf.ProtoMember(5)]
        public bool UploadedToCloud { get; set; }
        [ProtoBuf.ProtoMember(6)]
        public BloodPressure EndBrachialPressure
        {
            get { return endBrachialPressure; }
            set
            {
                endBrachialPressure = value;
                NotifyPropertyChanged("EndBrachialPressure");
            }
        }
        [ProtoBuf.ProtoMember(7)]
        public BloodPressure EndLeftAnklePressure
        {
            get { return endLeftAnklePressure; }
            set
            {
                endLeftAnklePressure = value;
                NotifyPropertyChanged("EndLeftAnklePressure");
            }
        }
        [ProtoBuf.ProtoMember(8)]
        public BloodPressure EndRightAnklePressure
        {
            get { return endRightAnklePressure; }
            set
            {
                endRightAnklePressure = value;
                NotifyPropertyChanged("EndRightAnklePressure");
            }
        }
        [ProtoBuf.ProtoMember(9)]
        public int HeartRate
        {
            get { return heartRate; }
            set
            {
                heartRate = value;
                NotifyPropertyChanged("HeartRate");
            }
        }
        [ProtoBuf.ProtoMember(10)]
        public float LeftAbpi
        {
            get { return leftAbpi; }
            set
            {
                leftAbpi = value;
                NotifyPropertyChanged("LeftAbpi");
                // BrushLeftAbpi is computed from LeftAbpi, so its change is raised too.
                NotifyPropertyChanged("BrushLeftAbpi");
            }
        }
        [ProtoBuf.ProtoMember(11)]
        public float RightAbpi
        {
            get { return rightAbpi; }
            set
            {
                rightAbpi = value;
                NotifyPropertyChanged("RightAbpi");
                // BrushRightAbpi is computed from RightAbpi, so its change is raised too.
                NotifyPropertyChanged("BrushRightAbpi");
            }
        }
        [ProtoBuf.ProtoMember(12)]
        public int DeflationStartSample { get; set; }//Is index in MeasurementPoints where deflation start
        /// <summary>
        /// Used as start plus count (Take(end − start)), so in GetArmDeflationRawValues the sample
        /// at this index is excluded.
        /// </summary>
        [ProtoBuf.ProtoMember(13)]
        public int DeflationEndSample { get; set; }
        [ProtoBuf.ProtoMember(14)]
        public PatientData Patient
        {
            // Created on first read, so this getter never returns null, including after null is
            // assigned.
            get { if(patient == null) { patient = new PatientData(); } return patient; }
            set
            {
                patient = value;
                NotifyPropertyChanged("Patient");
            }
        }
        [ProtoBuf.ProtoMember(15)]
        public MeasurementSample CurrentSample
        {
            // The most recent sample, or the default value while MeasurementPoints is empty.
            get { return MeasurementPoints.LastOrDefault(); }
        }
        [ProtoBuf.ProtoMember(16)]
        public bool Synchronized { get; set; }
        [ProtoBuf.ProtoMember(17)]
        public bool DisplayNoCharts { get; set; }
        [ProtoBuf.ProtoMember(18)]
        public ErrorData MeasurementErrors
        {
            get { return measurementErrors; }
            set
            {
                measurementErrors = value;
                NotifyPropertyChanged("MeasurementErrors");
            }
        }
        [ProtoBuf.ProtoMember(19)]
        public bool IsBrachialOnly
        {
            get { return isBrachialOnly; }
            set
            {
                isBrachialOnly = value;
                NotifyPropertyChanged("IsBrachialOnly");
            }
        }
        [ProtoBuf.ProtoMember(20)]
        public string Description
        {
            get { return description; }
            set
            {
                description = value;
                NotifyPropertyChanged("Description");
            }
        }
        [ProtoBuf.ProtoMember(21)]
        public string Physician
        {
            get { return physician; }
            set
            {
                physician = value;
                NotifyPropertyChanged("Physician");
            }
        }
        [ProtoBuf.ProtoMember(22, IsRequired = false)]
        public NewTestRequestObject InputRequest
        {
            get { return inputRequest; }
            set
            {
                inputRequest = value;
                NotifyPropertyChanged("InputRequest");
            }
        }
        [ProtoBuf.ProtoMember(23, IsRequired = false)]
        public bool HasBeenGDTSynced
        {
            get { return hasBeenGDTSynced; }
            // HasNotBeenGDTSynced is derived from the same field, so both changes are raised.
            set { hasBeenGDTSynced = value; NotifyPropertyChanged("HasBeenGDTSynced"); NotifyPropertyChanged("HasNotBeenGDTSynced"); }
        }
        public bool HasNotBeenGDTSynced
        {
            get { return !hasBeenGDTSynced; }
        }
        [ProtoBuf.ProtoMember(24, IsRequired = false)]
        public bool UploadedTomRECORDS
        {
            get { return uploadedTomRECORDS; }
            set { uploadedTomRECORDS = value; NotifyPropertyChanged("UploadedTomRECORDS"); }
        }
        [ProtoBuf.ProtoMember(25, IsRequired = false)]
        public Guid? OwnerId
        {
            get { return ownerId; }
            set
            {
                ownerId = value;
                NotifyPropertyChanged("OwnerId");
            }
        }
        [ProtoBuf.ProtoMember(26, IsRequired = false)]
        public Guid? Id
        {
            get { return id; }
            set
            {
                id = value;
                NotifyPropertyChanged("Id");
            }
        }

        public string ReportFileName
        {
            get
            {
                // Rebuilt on every read from MeasureStart as yyyy-MM-dd. First and last name,
                // joined without a separator, are appended after an underscore only when both are
                // non-blank. IdNumber is appended after another underscore when non-blank.
                reportFileName = string.Format("{0:yyyy-MM-dd}", MeasureStart);
                if(Patient != null)
                {
                    if(!string.IsNullOrWhiteSpace(Patient.FirstName)&& !string.IsNullOrWhiteSpace(Patient.LastName))
                    {
                        reportFileName = reportFileName + "_" + Patient.FirstName + Patient.LastName;
                    }
                    if (!string.IsNullOrWhiteSpace(Patient.IdNumber))
                    {
                        reportFileName = reportFileName + "_" + Patient.IdNumber;
                    }
                }
                return reportFileName;
            }
        }
        [ProtoBuf.ProtoMember(227, IsRequired = false)]
        public int Index
        {
            get { return index; }
            set
            {
                index = value;
                NotifyPropertyChanged("Index");
            }
        }
        [ProtoBuf.ProtoMember(27, IsRequired = false)]
        public PWVData PWVData
        {
            // Created on first read like Patient. The constructor's first read creates the
            // instance that its height handler watches.
            get { if (_PWVData == null) { _PWVData = new PWVData(); } return _PWVData; }
            set
            {
                _PWVData = value;
                NotifyPropertyChanged("PWVData");
            }
        }
        public bool CanCalculatePWV
        {
            get
            {
                // True only when the measurement is not brachial-only, at least 410 filtered
                // samples exist, at least one ABPI is not below 0.9, and no cuff has an error bit
                // set. For example, left 0.85 and right 0.95 pass, while 0.85 on both fails. A NaN
                // ABPI also passes, because !(NaN < 0.9) is true. Reading FilteredPoints here
                // builds its cache.
                if(!IsBrachialOnly && FilteredPoints.Count >= 410 && (!(LeftAbpi < 0.9) || !(RightAbpi < 0.9))
                    && (MeasurementErrors.BrachialError == 0 && MeasurementErrors.LeftAnkleError == 0 && MeasurementErrors.RightAnkleError == 0))
                    return true;
                else
                    return false;
            }
        }
        /// <summary>
        /// This function calculates PWVValue, baPWVValue and ArterialAge based on the filtered samples.
        /// It also sets Patient.Height and PWVData.Height to the given height.
        /// </summary>
        public void CalculatePWV(double Height)
        {
            // When the PWV_USB lock check fails, neither height nor results change, but the brush
            // notifications and the save below still run.
            if (Locks.CheckCredentials(Locks.LockType.PWV_USB, null))
            {
                // Setting Patient.Height also fires the constructor's patient handler, which
                // copies it into PWVData.Height. The next line then finds the values equal.
                Patient.Height = Height;
                PWVData.Height = Height;
                // All three arrays come from the same FilteredPoints list, so they have equal
                // length and aligned indexes.
                PWVMath.MedianResults CalculationOutcome = PWVMath.GetMinMedianDelays(FilteredPoints.Select(e => e.BrachialPressure).ToArray(), FilteredPoints.Select(e => e.LeftAnklePressure).ToArray(), FilteredPoints.Select(e => e.RightAnklePressure).ToArray());
                PWVData.PWVValue = PWVMath.GetFenleNex(CalculationOutcome, Patient.Height.Value);
                // Patient.Height.Value is read right after Height was assigned above, so it holds
                // the passed height.
                PWVData.baPWVValue = PWVMath.GetbaPWV(CalculationOutcome.MinMedianDelay, Patient.Height.Value);
                PWVData.ArterialAge = PWVMath.GetArterialAge(PWVData.PWVValue);
            }
            NotifyPropertyChanged("BrushcfPWV");
            NotifyPropertyChanged("BrushSPamp");
            // Persists the whole object under Id after each calculation, whether or not values
            // changed.
            DataSerializer.SaveObject(this, Id);
        }
        public void CalculateDCBP(bool NewMeasurement = false)
        {
            // -200 matches the constructor default, which CanCalculateDCBP accepts. If getDCBP
            // throws, the values stay -200 and are still stored below.
            int DCBPValue = -200;
            int SPAMPValue = -200;
            var DeflationMeasurementPoints = GetArmDeflationRawValues();
            // Detrended raw brachial pressure over the same window as GetArmDeflationRawValues,
            // converted to float for the call.
            var DeflationOscillationPoints = TrendRemover.RemoveTrend(MeasurementPoints.Skip(DeflationStartSample).Take(DeflationEndSample-DeflationStartSample).Select(e => e.RawBrachialPressure).ToList()).Select(e => (float)e).ToArray();

            if (NewMeasurement)
            {
                // For a new measurement, the raw array drops its first 350 samples and the
                // oscillation array its first 300, truncated to the raw array's new length. With a
                // 2000-sample window, raw keeps indexes 350–1999 and oscillation 300–1949, 1650
                // each. Under 350 samples leaves raw empty and leads to -101.
                DeflationMeasurementPoints = DeflationMeasurementPoints.Skip(350).Take(DeflationMeasurementPoints.Count() - 350).ToArray();
                DeflationOscillationPoints = DeflationOscillationPoints.Skip(300).Take(DeflationMeasurementPoints.Count()).ToArray();
            }

            if (DeflationMeasurementPoints.Length > 0)
            {
                // Math.Round uses banker's rounding, so 80.5 becomes 80. A negative pressure or
                // heart rate makes Convert.ToUInt32 throw OverflowException, and this code sits
                // outside the try block.
                uint DiastolicBP = Convert.ToUInt32(Math.Round(EndBrachialPressure.DiastolicPressure));
                uint SystolicBP = Convert.ToUInt32(Math.Round(EndBrachialPressure.SystolicPressure));
                uint MEANBP = Convert.ToUInt32(Math.Round(EndBrachialPressure.MeanPressure));
                uint HeartRateValue = Convert.ToUInt32(HeartRate);
                // Any cuff error bit stores -100 in both values. The method then returns before
                // the brush notifications and the save below.
                if (MeasurementErrors.BrachialError > 0 || MeasurementErrors.LeftAnkleError > 0 || MeasurementErrors.RightAnkleError > 0)
                {
                    DCBP = -100;
                    SPAMP = -100;
                    return;
                }

                // Default handles let the finally block test IsAllocated even if the first Alloc
                // throws.
                GCHandle DeflationPtr = new GCHandle();
                GCHandle DeflationOscillationPtr = new GCHandle();
                try
                {
                    // Pinning stops the garbage collector from moving the arrays while getDCBP
                    // works with their raw addresses. Only the raw array's length is passed as the
                    // count.
                    DeflationPtr = GCHandle.Alloc(DeflationMeasurementPoints, GCHandleType.Pinned);
                    DeflationOscillationPtr = GCHandle.Alloc(DeflationOscillationPoints, GCHandleType.Pinned);

                    AbpiMdApp.DCBP.DCBP.getDCBP(DeflationPtr.AddrOfPinnedObject(), DeflationOscillationPtr.AddrOfPinnedObject(), DeflationMeasurementPoints.Count(), DiastolicBP, SystolicBP, MEANBP, HeartRateValue, ref DCBPValue, ref SPAMPValue);

                }
                catch
                {
                    // keep the values that were set before the calculation
                }
                finally
                {
                    // Each pinned handle is released, also after an exception, so the arrays can
                    // be moved and collected again.
                    if (DeflationPtr.IsAllocated)
                        DeflationPtr.Free();
                    if (DeflationOscillationPtr.IsAllocated)
                        DeflationOscillationPtr.Free();
                }
            }
            else
            {
                // An empty deflation window yields -101 for both values, which CanCalculateDCBP
                // rejects.
                DCBPValue = -101;
                SPAMPValue = -101;
            }
            // The property setters raise DCBP, SPAMP and CanCalculateDCBP; the brushes are raised
            // separately below.
            DCBP = DCBPValue;
            SPAMP = SPAMPValue;
            NotifyPropertyChanged("BrushcfPWV");
            NotifyPropertyChanged("BrushSPamp");
            DataSerializer.SaveObject(this, Id);
        }
        [ProtoBuf.ProtoMember(100, IsRequired = true)]
        public int DCBP
        {
            get { return dcbp; }
            set
            {
                dcbp = value;
                NotifyPropertyChanged("DCBP");
                NotifyPropertyChanged("CanCalculateDCBP");
            }
        }
        [ProtoBuf.ProtoMember(101, IsRequired = true)]
        public int SPAMP
        {
            get { return spamp; }
            set
            {
                spamp = value;
                NotifyPropertyChanged("SPAMP");
                NotifyPropertyChanged("CanCalculateDCBP");
            }
        }
        public bool CanCalculateDCBP
        {
            get
            {
                // Each value must be either the untouched -200 or a non-negative result, and the
                // measurement must not be brachial-only. The -100 and -101 codes and any other
                // negative value make it false.
                if((DCBP == -200 || DCBP >= 0) &&
                (SPAMP == -200 || SPAMP >= 0) && !IsBrachialOnly)
                    return true;
                else
                    return false;
            }
        }
        public void AddMeasurementSample(MeasurementSample sample)
        {
            // CanCalculatePWV is raised because it reads FilteredPoints, though its cache keeps
            // its first non-empty contents.
            MeasurementPoints.Add(sample);
            NotifyPropertyChanged("CurrentSample");
            NotifyPropertyChanged("CanCalculatePWV");
        }
        
        public void NotifyPropertyChanged(string property)
        {
            // The null-conditional call makes raising with no subscribers a no-op.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }
        public float[] GetArmDeflationRawValues()
        {
          // Raw brachial samples from DeflationStartSample up to, not including,
          // DeflationEndSample. For example, 1000 and 3000 give 2000 floats. The result is empty
          // when end ≤ start or start is past the last sample.
          return MeasurementPoints.Skip(DeflationStartSample).Take(DeflationEndSample - DeflationStartSample).Select(e => (float)e.RawBrachialPressure).ToArray();
        }

        public MeasurementData()
        {
            // Setters run here before any handler is attached; id is assigned to the field, so no
            // Id change is raised.
            MeasurementPoints = new BindingList<MeasurementSample>();
            EndBrachialPressure = new BloodPressure();
            EndLeftAnklePressure = new BloodPressure();
            EndRightAnklePressure = new BloodPressure();
            patient = new PatientData();
            DCBP = -200;
            SPAMP = -200;
            MeasurementErrors = new ErrorData() { BrachialError = 0, LeftAnkleError = 0, RightAnkleError = 0 };
            IsBrachialOnly = false;
            Description = "";
            Physician = "";
            id = Guid.NewGuid();
            // The handlers keep height equal between PWVData and Patient. The inequality checks
            // stop each copy from triggering the other handler endlessly. Only the instances
            // present here are watched; objects assigned later through the Patient or PWVData
            // setters get no handler.
            PWVData.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "Height" && PWVData.Height!= patient.Height)
                {
                    Patient.Height = PWVData.Height;
                }
            };
            patient.PropertyChanged += (s, e) =>
            {
                // Date of birth feeds the age used by both age-based brushes, while gender only
                // affects BrushSPamp.
                if (e.PropertyName == "DateOfBirth")
                {
                    NotifyPropertyChanged("BrushSPamp");
                    NotifyPropertyChanged("BrushcfPWV");
                }
                else if (e.PropertyName == "Gender")
                    NotifyPropertyChanged("BrushSPamp");
                else if (e.PropertyName == "Height" && PWVData.Height != patient.Height)
                {
                    PWVData.Height = Patient.Height;
                }
            };
        }
        public SolidColorBrush BrushcfPWV
        {
            get
            {
                if (patient.DateOfBirth != null)
                {
                    // Age in whole years, measured against UTC now with 365.25 days per year and
                    // truncated. For example, 18262 days gives 49.99, so 49.
                    int PatientAge = (int)((DateTime.UtcNow - ((DateTime)patient.DateOfBirth)).TotalDays / 365.25);
                    if (PWVData.ArterialAge != null && PWVData.ArterialAge != double.NaN)
                    {
                        SolidColorBrush BrushColor = Constants.Colors.Transparent;
                        // Thresholds relative to age: arterial age below age + 5 is green, age + 5
                        // to age + 9 is yellow, and age + 10 or more is red. For age 50, 54.9
                        // stays green because the later checks use the truncated 54; 57 is yellow
                        // and 60 is red.
                        if ((double)PWVData.ArterialAge < PatientAge + 5)
                        {
                            BrushColor = Constants.Colors.InterfaceOkGreen;
                        }
                        if (PatientAge + 5 <= (int)PWVData.ArterialAge && (int)PWVData.ArterialAge < PatientAge + 10)
                        {
                            BrushColor = Constants.Colors.InterfaceWarningYellow;
                        }
                        if (PatientAge + 10 <= (int)PWVData.ArterialAge)
                        {
                            BrushColor = Constants.Colors.InterfaceErrorRed;
                        }
                        return BrushColor;
                    }
                    else return Constants.Colors.Transparent;
                }
                else
                {
                    // Without a date of birth, PWVValue alone decides: 10 or less is green, above
                    // 10 red, none transparent.
                    if (PWVData.PWVValue != null)
                    {
                        if ((double)PWVData.PWVValue <= 10)
                        {
                            return Constants.Colors.InterfaceOkGreen;
                        }
                        else
                            return Constants.Colors.InterfaceErrorRed;
                    }
                    else
                        return Constants.Colors.Transparent;
                }
            }
        }
        public SolidColorBrush BrushLeftAbpi
        {
            get
            {
                if (IsBrachialOnly)
                    return Constants.Colors.Transparent;
                // Rounded to two decimals first. Values from 1.0 to 1.4 are green and values
                // strictly between 0.9 and 1.0 yellow. Everything else, including 0.90 and above
                // 1.4, is red, so 1.404 rounds to 1.40 and is green.
                var abpi = Math.Round(LeftAbpi, 2);
                if (abpi <= 1.4 && abpi >= 1.0)
                {
                    return Constants.Colors.InterfaceOkGreen;
                }
                else if (abpi < 1.0 && abpi > 0.9)
                {
                    return Constants.Colors.InterfaceWarningYellow;
                }
                return Constants.Colors.InterfaceErrorRed;
            }
        }
        public SolidColorBrush BrushRightAbpi
        {
            get
            {
                if (IsBrachialOnly)
                    return Constants.Colors.Transparent;
                // Same rounding and thresholds as BrushLeftAbpi, applied to RightAbpi.
                var abpi = Math.Round(RightAbpi, 2);
                if (abpi <= 1.4 && abpi >= 1.0)
                {
                    return Constants.Colors.InterfaceOkGreen;
                }
                else if (abpi < 1.0 && abpi > 0.9)
                {
                    return Constants.Colors.InterfaceWarningYellow;
                }
                return Constants.Colors.InterfaceErrorRed;
            }
        }
        public SolidColorBrush BrushSPamp
        {
            get
            {
                if (patient.DateOfBirth != null)
                {
                    int PatientAge = (int)((DateTime.UtcNow - ((DateTime)patient.DateOfBirth)).TotalDays / 365.25);
                    if (SPAMP >= 0)
                    {

                        // Gender value 1 uses ceil(−0.307·age + 17.445) up to age 45 and 4 above.
                        // Every other gender value, including none, uses ceil(−0.221·age + 19.457)
                        // up to 55 and 6 above. For example, age 40 with value 1 gives ceil(5.165)
                        // = 6, so SPAMP 5 is red and 6 green. Age 50 otherwise gives ceil(8.407) =
                        // 9.
                        if (Patient?.Gender?.Value == 1)
                        {
                            if (PatientAge <= 45)
                            {
                                if (SPAMP < Math.Ceiling(-0.307 * PatientAge + 17.445))
                                {
                                    return Constants.Colors.InterfaceErrorRed;
                                }
                                return Constants.Colors.InterfaceOkGreen;
                            }
                            else
                            {
                                if (SPAMP < 4) { return Constants.Colors.InterfaceErrorRed; }
                                else
                                    return Constants.Colors.InterfaceOkGreen;
                            }
                        }
                        else
                        {
                            if (PatientAge <= 55)
                            {
                                if (SPAMP < Math.Ceiling(-0.221 * PatientAge + 19.457))
                                {
                                    return Constants.Colors.InterfaceErrorRed;
                                }
                                return Constants.Colors.InterfaceOkGreen;
                            }
                            else
                            {
                                if (SPAMP < 6) { return Constants.Colors.InterfaceErrorRed; }
                                else
                                    return Constants.Colors.InterfaceOkGreen;
                            }
                        }
                    }
                    else
                        return Constants.Colors.Transparent;
                }
                else if (spamp >= 0)
                {
                    if (patient?.Gender?.Value == 1)
                    {
                        if (spamp < 6) { return Constants.Colors.InterfaceErrorRed; }
                        else
                            return Constants.Colors.InterfaceOkGreen;
                    }
                    else
                    {
                        if (spamp < 8) { return Constants.Colors.InterfaceErrorRed; }
                        else
                            return Constants.Colors.InterfaceOkGreen;
                    }
                }
                else
                    return Constants.Colors.Transparent;
            }
        }

    }
    /// <summary>
    /// Pressures of a cuff at the end of the measurement
    /// </summary>
    [Serializable]
    [ProtoBuf.ProtoContract]
    public class BloodPressure
    {
        [ProtoBuf.ProtoMember(1)]
        public float SystolicPressure { get; set; }
        [ProtoBuf.ProtoMember(2)]
        public float DiastolicPressure { get; set; }
        [ProtoBuf.ProtoMember(3)]
        public float MeanPressure { get; set; }
    }

    /// <summary>
    /// Holds one error bit field per cuff. CanCalculatePWV and CalculateDCBP treat any non-zero
    /// field as a failed measurement.
    /// </summary>
    [Serializable]
    [ProtoBuf.ProtoContract]
    public class ErrorData
    {
        /// <summary>
        /// Bit field of MeasurementErrors flags for the brachial cuff
        /// </summary>
        [ProtoBuf.ProtoMember(1)]
        public int BrachialError { get; set; }
        /// <summary>
        /// Bit field of MeasurementErrors flags for the left ankle cuff
        /// </summary>
        [ProtoBuf.ProtoMember(2)]
        public int LeftAnkleError { get; set; }
        /// <summary>
        /// Bit field of MeasurementErrors flags for the right ankle cuff
        /// </summary>
        [ProtoBuf.ProtoMember(3)]
        public int RightAnkleError { get; set; }
        /// <summary>
        /// error codes of all bits set in the error number, separated by commas
        /// </summary>
        public static string ErrorNumberToErrorString(int ErrorNumber)
        {
            string ErrorString = string.Empty;
            List<bool> ErrorBools = new List<bool>();
            // Splits the number into bits, least significant first; zero or a negative number
            // leaves the list empty, so the result is an empty string. For example, 5 gives true,
            // false, true.
            while (ErrorNumber >= 1)
            {
                ErrorBools.Add(ErrorNumber % 2 == 1);
                ErrorNumber /= 2;
            }
            for(int i = 0; i < ErrorBools.Count; i++)
            {
                if (ErrorBools[i])
                {
                    if (string.IsNullOrEmpty(ErrorString))
                    {
                        // Each set bit i is cast back to the flag 2^i, so 5 yields the codes for
                        // flags 1 and 4 joined by ", " in ascending order.
                        ErrorString = MeasurementErrorHelper.GetErrorCode((MeasurementErrors)((int)Math.Pow(2, i)));
                    }
                    else
                        ErrorString += ", " + MeasurementErrorHelper.GetErrorCode((MeasurementErrors)((int)Math.Pow(2, i)));
                }
            }
            return ErrorString;
        }
        /// <summary>
        /// convert error number to list of MeasurementErrors
        /// </summary>
        public static List<MeasurementErrors> ErrorNumberToErrorList(int ErrorNumber)
        {
            List<MeasurementErrors> ErrorList = new List<MeasurementErrors>();
            List<bool> ErrorBools = new List<bool>();
            // Same bit split as ErrorNumberToErrorString. 6 gives flags 2 and 4 in ascending
            // order, and zero or a negative number gives an empty list.
            while (ErrorNumber >= 1)
            {
                ErrorBools.Add(ErrorNumber % 2 == 1);
                ErrorNumber /= 2;
            }
            for (int i = 0; i < ErrorBools.Count; i++)
            {
                if (ErrorBools[i])
                {
                    ErrorList.Add((MeasurementErrors)((int)Math.Pow(2, i)));
                }
            }
            return ErrorList;
        }
    }
}
