namespace AbpiMdApp.Report.Components
{
    /// <summary>
    /// The printout's pulse wave values, those of the given measurement (null without one).
    /// </summary>
    public class PulseWaveVelocityViewModel
    {
        public PulseWaveVelocityViewModel(ReportMeasurementData measurement)
        {
            PWVData = measurement?.PWVData;
        }

        public PWVData PWVData { get; }
    }
}
