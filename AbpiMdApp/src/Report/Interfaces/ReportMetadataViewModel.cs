using System;
using System.Collections.Generic;
using System.Linq;
using AbpiMdApp.Report.Components;
using ProtoBuf;

namespace AbpiMdApp.Report.Interfaces
{
    /// <summary>
    /// The report as it is set up in the report view and kept in the reports archive. Every set
    /// raises PropertyChanged, on which MainWindow rebuilds the printout. MeasurementList,
    /// IsInitialized, ShowArchive and ReportTypes are not saved.
    /// </summary>
    [ProtoContract]
    public class ReportMetadataViewModel : PropertyChangedTemplate, System.ComponentModel.INotifyPropertyChanged
    {
        private Guid? reportId;
        private DateTime? createdAt;
        private bool hasBeenSaved;
        private bool isInitialized;
        private bool showArchive;
        private ReportType reportType;
        private string measurementDescription;
        private string operatorName;
        private ICDDiagnosesViewModel _ICDDiagnoses;
        private ReportSymptomsViewModel reportSymptoms;
        private RiskFactorsViewModel riskFactors;
        private ReportMeasurementDataSelectionViewModel measurementList;
        private ReportMeasurementData leftArmMeasurement;
        private ReportMeasurementData rightArmMeasurement;
        private bool printDCBP;
        private bool printGraphs;
        private bool printICDDiagnosis;
        private bool printPWV;
        private bool printReferenceScale;
        private bool printRiskFactors;
        private bool printSymptoms;

        /// <summary>
        /// Tags 1 to 18 are the archived form; keep each number with its property, or saved reports
        /// read into the wrong members.
        /// </summary>
        [ProtoMember(1)]
        public Guid? ReportId { get => reportId; set { reportId = value; NotifyPropertyChanged(); } }
        [ProtoMember(2)]
        public DateTime? CreatedAt { get => createdAt; set { createdAt = value; NotifyPropertyChanged(); } }
        [ProtoMember(3)]
        public bool HasBeenSaved { get => hasBeenSaved; set { hasBeenSaved = value; NotifyPropertyChanged(); } }
        /// <summary>
        /// IsInitialized and ShowArchive have no ProtoMember, so they start false after loading a
        /// saved report.
        /// </summary>
        public bool IsInitialized { get => isInitialized; set { isInitialized = value; NotifyPropertyChanged(); } }
        public bool ShowArchive { get => showArchive; set { showArchive = value; NotifyPropertyChanged(); } }
        [ProtoMember(4)]
        public ReportType ReportType { get => reportType; set { reportType = value; NotifyPropertyChanged(); } }
        /// <summary>
        /// Every instance gets its own three entries; a loaded ReportType is a new object and
        /// matches one of them through ReportType.Equals.
        /// </summary>
        public IEnumerable<ReportType> ReportTypes { get; set; } = new[] { new ReportType { Value = 0 }, new ReportType { Value = 1 }, new ReportType { Value = 2 } };
        [ProtoMember(5)]
        public string MeasurementDescription { get => measurementDescription; set { measurementDescription = value; NotifyPropertyChanged(); } }
        [ProtoMember(6)]
        public string OperatorName { get => operatorName; set { operatorName = value; NotifyPropertyChanged(); } }

        /// <summary>
        /// The printout copies the chosen diagnoses, so choosing one is raised as a change of
        /// ICDDiagnoses.
        /// </summary>
        [ProtoMember(7)]
        public ICDDiagnosesViewModel ICDDiagnoses
        {
            get => _ICDDiagnoses;
            set
            {
                _ICDDiagnoses = value;
                // The handler stays on a replaced instance, so its later changes are still raised
                // here as ICDDiagnoses.
                if (value != null)
                    value.PropertyChanged += (s, e) => NotifyPropertyChanged(nameof(ICDDiagnoses));
                NotifyPropertyChanged();
            }
        }
        [ProtoMember(8)]
        public ReportSymptomsViewModel ReportSymptoms { get => reportSymptoms; set { reportSymptoms = value; NotifyPropertyChanged(); } }
        [ProtoMember(9)]
        public RiskFactorsViewModel RiskFactors { get => riskFactors; set { riskFactors = value; NotifyPropertyChanged(); } }

        /// <summary>
        /// Setting IsLeftArmMeasurement or IsRightArmMeasurement on an entry makes it that arm's
        /// measurement; clearing it on the current one leaves that arm without a measurement.
        /// </summary>
        public ReportMeasurementDataSelectionViewModel MeasurementList
        {
            get => measurementList;
            set
            {
                measurementList = value;
                // A null MeasurementList subscribes nothing; handlers added for an earlier list
                // stay on its entries.
                foreach (ReportMeasurementData entry in value?.List ?? Enumerable.Empty<ReportMeasurementData>())
                {
                    entry.PropertyChanged += (s, e) =>
                    {
                        // Setting a flag takes the entry; clearing it empties the arm only if this
                        // entry is the current one. The previous entry's flag is left as it is.
                        if (e.PropertyName == nameof(entry.IsLeftArmMeasurement) && (entry.IsLeftArmMeasurement || LeftArmMeasurement == entry))
                            LeftArmMeasurement = entry.IsLeftArmMeasurement ? entry : null;
                        if (e.PropertyName == nameof(entry.IsRightArmMeasurement) && (entry.IsRightArmMeasurement || RightArmMeasurement == entry))
                            RightArmMeasurement = entry.IsRightArmMeasurement ? entry : null;
                    };
                }
                NotifyPropertyChanged();
            }
        }
        /// <summary>
        /// Setting an arm directly does not touch the entry's IsLeftArmMeasurement or
        /// IsRightArmMeasurement flag.
        /// </summary>
        [ProtoMember(10)]
        public ReportMeasurementData LeftArmMeasurement { get => leftArmMeasurement; set { leftArmMeasurement = value; NotifyPropertyChanged(); } }
        [ProtoMember(11)]
        public ReportMeasurementData RightArmMeasurement { get => rightArmMeasurement; set { rightArmMeasurement = value; NotifyPropertyChanged(); } }

        /// <summary>
        /// Of the left- and right-arm measurements the one with the higher brachial systolic
        /// pressure, the arm the ankle pressures are referred to; with one arm measured, that one.
        /// </summary>
        public ReportMeasurementData DominantArmMeasurement =>
            (RightArmMeasurement?.EndBrachialPressure?.SystolicPressure ?? 0) > (LeftArmMeasurement?.EndBrachialPressure?.SystolicPressure ?? 0) ? RightArmMeasurement : LeftArmMeasurement ?? RightArmMeasurement;

        /// <summary>
        /// With left 120 and right 135 mmHg systolic, the right arm is dominant; on a tie or with
        /// no pressures, left wins when set. DominantArmMeasurement and Patient raise no change
        /// event; listeners must react to LeftArmMeasurement or RightArmMeasurement.
        /// </summary>
        public PatientData Patient => DominantArmMeasurement?.Patient;

        /// <summary>
        /// Print flags are saved with the report; PrintoutFormViewModel copies them once when
        /// building the printout.
        /// </summary>
        [ProtoMember(12)]
        public bool PrintDCBP { get => printDCBP; set { printDCBP = value; NotifyPropertyChanged(); } }
        [ProtoMember(13)]
        public bool PrintGraphs { get => printGraphs; set { printGraphs = value; NotifyPropertyChanged(); } }
        [ProtoMember(14)]
        public bool PrintICDDiagnosis { get => printICDDiagnosis; set { printICDDiagnosis = value; NotifyPropertyChanged(); } }
        [ProtoMember(15)]
        public bool PrintPWV { get => printPWV; set { printPWV = value; NotifyPropertyChanged(); } }
        [ProtoMember(16)]
        public bool PrintReferenceScale { get => printReferenceScale; set { printReferenceScale = value; NotifyPropertyChanged(); } }
        [ProtoMember(17)]
        public bool PrintRiskFactors { get => printRiskFactors; set { printRiskFactors = value; NotifyPropertyChanged(); } }
        [ProtoMember(18)]
        public bool PrintSymptoms { get => printSymptoms; set { printSymptoms = value; NotifyPropertyChanged(); } }
    }
}
