namespace AbpiMdApp.Report.Components
{
    /// <summary>
    /// The report's two arm measurements, each of which may be null.
    /// </summary>
    public class MeasurementMetadataViewModel
    {
        public MeasurementMetadataViewModel(ReportMeasurementData left, ReportMeasurementData right)
        {
            LeftArmMeasurement = left;
            RightArmMeasurement = right;
            HasBothMeasurements = left != null && right != null;
        }

        public ReportMeasurementData LeftArmMeasurement { get; }
        public ReportMeasurementData RightArmMeasurement { get; }
        public bool HasBothMeasurements { get; }
    }
}
