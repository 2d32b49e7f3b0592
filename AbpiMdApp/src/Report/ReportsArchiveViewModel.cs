using System.Collections.ObjectModel;

namespace AbpiMdApp.Report
{
    /// <summary>
    /// The saved reports, newest first.
    /// </summary>
    public class ReportsArchiveViewModel : PropertyChangedTemplate, System.ComponentModel.INotifyPropertyChanged
    {
        private ObservableCollection<Interfaces.ReportMetadataViewModel> list = new ObservableCollection<Interfaces.ReportMetadataViewModel>();

        /// <summary>
        /// Replacing the collection raises List; adding or removing items is announced by the
        /// collection itself.
        /// </summary>
        public ObservableCollection<Interfaces.ReportMetadataViewModel> List { get => list; set { list = value; NotifyPropertyChanged(); } }
    }
}
