using System;

namespace AbpiMdApp.Report.Components
{
    /// <summary>
    /// The printout's report identity: its ReportData (Id and TimeOfMeasurement).
    /// </summary>
    public class ReportMetadataViewModel : ReportDataViewModel
    {
        public ReportMetadataViewModel(ReportData data) : base(data)
        {
        }

        public Guid? ReportId => ReportData?.Id;
    }
}
