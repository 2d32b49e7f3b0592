namespace AbpiMdApp.Report.Components
{
    /// <summary>
    /// The measurement's DCBP and SPAMP with its brachial error bits, typed as ALAMFormatConverter
    /// reads them (SPAMP as float).
    /// </summary>
    public class DCBPViewModel
    {
        public DCBPViewModel(ReportMeasurementData measurement)
        {
            DCBP = measurement?.DCBP ?? 0;
            SPAMP = measurement?.SPAMP ?? 0;
            Error = measurement?.MeasurementErrors?.BrachialError ?? 0;
        }

        public int DCBP { get; }
        public float SPAMP { get; }
        public int Error { get; }
    }
}
