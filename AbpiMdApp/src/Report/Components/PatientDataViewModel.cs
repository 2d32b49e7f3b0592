namespace AbpiMdApp.Report.Components
{
    /// <summary>
    /// The printout's patient, the patient of the report's dominant-arm measurement (may be null).
    /// </summary>
    public class PatientDataViewModel
    {
        public PatientDataViewModel(PatientData patient)
        {
            Patient = patient;
        }

        public PatientData Patient { get; }
    }
}
