/*
 * Builds the data shown on the printout form from a report model. The constructor takes the
 * dominant-arm measurement and wraps the patient, institution, metadata, risk factors, symptoms,
 * diagnoses, charts, pulse wave velocity and DCBP sections in their own view models. It also
 * copies the flags that choose which optional sections get printed. A charts model from an earlier
 * form is reused only if it matches the new measurement. Each property setter stores its value and
 * raises a change notification. A change to the global application settings raises a notification
 * for every property.
 */
using System;

using AbpiMdApp.Types;
using AbpiMdApp.Report.Components;
using System.Linq;
using AbpiMdApp.Settings;
using AbpiMdApp.Report.Interfaces;

namespace AbpiMdApp.Report
{
    /// <summary>
    /// Holds one view model per printout section and one bool per optional section; it has no logic
    /// beyond construction and change notification.
    /// </summary>
    public class PrintoutFormViewModel: PropertyChangedTemplate, System.ComponentModel.INotifyPropertyChanged
    {
        private ReportMeasurementData measurement;
        private PatientDataViewModel patientData;
        private InstitutionDataViewModel institutionData;
        private Components.ReportMetadataViewModel reportMetadata;
        private MeasurementMetadataViewModel measurementMetadata;
        private ReferenceScaleViewModel referenceScale;
        private RiskFactorsViewModel riskFactors;
        private SymptomsViewModel patientSymptoms;
        private MeasurementChartsViewModel measurementCharts;
        private MeasurementCommentViewModel measurementComment;
        private ICDDiagnosesViewModel _ICDDiagnoses;
        private PulseWaveVelocityViewModel pulseWaveVelocity;
        private DCBPViewModel _DCBP;
        /// <summary>
        /// These flags are copied from the report model at construction, so later changes to that
        /// model do not reach this form.
        /// </summary>
        private bool printRiskFactors;
        private bool printSymptoms;
        private bool printICDDiagnosis;
        private bool printReferenceScale;
        private bool printGraphs;
        private bool printDCBP;
        private bool printPWV;

        /// <summary>
        /// Leaves every section null and every print flag false; nothing is filled in until the
        /// properties are set.
        /// </summary>
        public PrintoutFormViewModel()
        {
           
        }
        /// <summary>
        /// Public constructor for printout dialog box
        /// </summary>
        /// <param name="reportModel">The report model</param>
        /// <param name="Institution"></param>
        /// <param name="previousModel"></param>
        public PrintoutFormViewModel(
            Interfaces.ReportMetadataViewModel reportModel,
            InstitutionData Institution,
            Guid? ReportId,
            MeasurementChartsViewModel previousModel = null)
        {
            // Measurement is assigned first because later steps read it: the match check, the
            // report timestamp, and the reference scale, charts, PWV and DCBP view models.
            Measurement = reportModel.DominantArmMeasurement;
            // The null-conditional makes the expression null, not false, when previousModel is
            // null, so only an explicit mismatch discards it. For example, charts built for a
            // different measurement return false here, and new charts are built further down.
            if (previousModel?.MeasurementsMatch(Measurement) == false)
                previousModel = null;
            PatientData = new PatientDataViewModel(reportModel.Patient);
            InstitutionData = new InstitutionDataViewModel(Institution);
            // The operator name comes from the report model, not from the institution data.
            InstitutionData.OperatorName = reportModel.OperatorName;
            PrintRiskFactors = reportModel.PrintRiskFactors;
            PrintSymptoms = reportModel.PrintSymptoms;
            PrintICDDiagnosis = reportModel.PrintICDDiagnosis;
            PrintReferenceScale = reportModel.PrintReferenceScale;
            PrintGraphs = reportModel.PrintGraphs;
            PrintDCBP = reportModel.PrintDCBP;
            PrintPWV = reportModel.PrintPWV;
            
            // Without a ReportId a new Guid is generated for each form. TimeOfMeasurement stays
            // null when there is no dominant-arm measurement.
            ReportMetadata = new Components.ReportMetadataViewModel(
                new ReportData { 
                    Id = ReportId ?? Guid.NewGuid(),
                    TimeOfMeasurement = Measurement?.MeasureStart
                }
                ); 
            // Both arms are passed here, while the other sections use only the dominant arm.
            // HasBothMeasurements from this object decides how new charts are built.
            MeasurementMetadata = new MeasurementMetadataViewModel(
                reportModel.LeftArmMeasurement,
                reportModel.RightArmMeasurement);
            ReferenceScale = new ReferenceScaleViewModel(Measurement);
            RiskFactors = new RiskFactorsViewModel(reportModel.RiskFactors.RiskFactorsModel);
            PatientSymptoms = new SymptomsViewModel(reportModel.ReportSymptoms.SymptomsModel);
            // Reusing the previous instance keeps the existing charts object instead of building a
            // new one from the same measurement.
            MeasurementCharts = previousModel ?? new MeasurementChartsViewModel(Measurement, MeasurementMetadata.HasBothMeasurements);
            MeasurementComment = new MeasurementCommentViewModel()
            {
                Comment = reportModel.MeasurementDescription,
            };
            PulseWaveVelocity = new PulseWaveVelocityViewModel(Measurement);
            // Exactly three diagnosis slots are passed, taken from First, Second and Third.
            ICDDiagnoses = new ICDDiagnosesViewModel(reportModel.ICDDiagnoses.First, reportModel.ICDDiagnoses.Second, reportModel.ICDDiagnoses.Third);
            DCBP = new DCBPViewModel(Measurement);
            // Any change to the global settings, not only the black-and-white setting, passes a
            // null name. INotifyPropertyChanged listeners read a null name as every property
            // having changed, so bindings re-read BlackAndWhite too.
            GlobalAppSettings.PropertyChanged += (s, e) => NotifyPropertyChanged((string)null);
        }
        #region Public Properties
        public ReportMeasurementData Measurement { get => measurement;
            set { measurement = value; NotifyPropertyChanged(); }
        }
        public PatientDataViewModel PatientData { get => patientData;
            set { patientData = value; NotifyPropertyChanged(); }
        }
        public InstitutionDataViewModel InstitutionData { get => institutionData;
            // This setter also notifies BlackAndWhite, whose value comes from global settings
            // rather than from any field of this class.
            set { institutionData = value; NotifyPropertyChanged(); NotifyPropertyChanged(nameof(BlackAndWhite)); }
        }
        public Components.ReportMetadataViewModel ReportMetadata { get => reportMetadata;
            set { reportMetadata = value; NotifyPropertyChanged(); }
        }
        public MeasurementMetadataViewModel MeasurementMetadata { get => measurementMetadata;
            set { measurementMetadata = value; NotifyPropertyChanged(); }
        }
        public ReferenceScaleViewModel ReferenceScale { get => referenceScale;
            set { referenceScale = value; NotifyPropertyChanged(); }
        }
        public RiskFactorsViewModel RiskFactors { get => riskFactors;
            set { riskFactors = value; NotifyPropertyChanged(); }
        }
        public SymptomsViewModel PatientSymptoms { get => patientSymptoms;
            set { patientSymptoms = value;   NotifyPropertyChanged(); }
        }
        /// <summary>
        /// When the constructor reuses a charts model, this property holds the same instance that
        /// was passed in as previousModel.
        /// </summary>
        public MeasurementChartsViewModel MeasurementCharts { get => measurementCharts;
            set { measurementCharts = value; NotifyPropertyChanged(); }
        }
        public MeasurementCommentViewModel MeasurementComment { get => measurementComment;
            set { measurementComment = value; NotifyPropertyChanged(); }
        }
        public ICDDiagnosesViewModel ICDDiagnoses
        {
            get => _ICDDiagnoses;
            set { _ICDDiagnoses = value; NotifyPropertyChanged(); }
        }
        public PulseWaveVelocityViewModel PulseWaveVelocity { get => pulseWaveVelocity;
            set { pulseWaveVelocity = value;  NotifyPropertyChanged(); }
        }

        public DCBPViewModel DCBP
        {
            get => _DCBP;
            set { _DCBP = value; NotifyPropertyChanged(); }
        }

        public bool PrintRiskFactors { get => printRiskFactors;
            set { printRiskFactors = value; NotifyPropertyChanged(); }
        }
        public bool PrintSymptoms
        {
            get => printSymptoms;
            set { printSymptoms = value;  NotifyPropertyChanged(); }
        }
        public bool PrintICDDiagnosis
        {
            get => printICDDiagnosis;
            set { printICDDiagnosis = value; NotifyPropertyChanged(); }
        }
        /// <summary>
        /// Sets/Gets whether to print reference scale
        /// </summary>
        public bool PrintReferenceScale
        {
            get => printReferenceScale;
            set { printReferenceScale = value; NotifyPropertyChanged(); }
        }

        /// <summary>
        /// Sets/Gets whether to print graphs
        /// </summary>
        public bool PrintGraphs
        { 
            get => printGraphs;
            set { printGraphs = value; NotifyPropertyChanged(); }
        }

        /// <summary>
        /// Sets/Gets whether to print DCBP
        /// </summary>
        public bool PrintDCBP
        {
            get => printDCBP;
            set { printDCBP = value; NotifyPropertyChanged(); }
        }

        /// <summary>
        /// Sets/Gets whether to print PWV
        /// </summary>
        public bool PrintPWV
        {
            get => printPWV;
            set { printPWV = value; NotifyPropertyChanged(); }
        }
        #endregion
        /// <summary>
        /// This property has no backing field or setter; it always reflects the current global
        /// setting. Bindings see changes only through the notifications raised by the settings
        /// handler and the InstitutionData setter.
        /// </summary>
        public bool BlackAndWhite { 
            get => GlobalAppSettings.PrintBlackAndWhiteOnly;
        }
    }
}

// Imported by PrintoutFormViewModel.cs; no type lives in it.
namespace AbpiMdApp.Types { }
