using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace AbpiMdApp.Report.Interfaces
{
    /// <summary>
    /// The measurements a report can be made from. An entry whose IsLeftArmMeasurement or
    /// IsRightArmMeasurement is set becomes that arm's measurement of the report (see
    /// ReportMetadataViewModel.MeasurementList).
    /// </summary>
    public class ReportMeasurementDataSelectionViewModel
    {
        public ReportMeasurementDataSelectionViewModel(IEnumerable<ReportMeasurementData> list)
        {
            List = new ObservableCollection<ReportMeasurementData>(list);
        }

        public ObservableCollection<ReportMeasurementData> List { get; set; }
    }
}
