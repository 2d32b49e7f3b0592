/*
 * State for the report history screen: the list of reports, the report in focus, and which of
 * three views is shown, each raising change notification when replaced.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace AbpiMdApp.Report
{
    public class ReportHistoryViewModel : INotifyPropertyChanged
    {
        private ReportsView currentView;
        private ReportData currentReport;
        private ObservableCollection<ReportData> reports = new ObservableCollection<ReportData>();

        public ReportHistoryViewModel()
        {
            // Reports is still the new empty collection here, so CurrentReport always starts as a
            // new ReportData.
            CurrentReport = Reports.Any() ? Reports.First() : new ReportData();
        }

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CurrentView defaults to History, the value 0.
        /// </summary>
        public enum ReportsView
        {
            History = 0,
            Details = 1,
            Preview = 2
        }

        public ObservableCollection<ReportData> Reports
        {
            get { return reports; }
            set
            {
                // Replacing the collection notifies Reports; adding or removing items is reported
                // by ObservableCollection itself.
                reports = value;
                NotifyPropertyChanged("Reports");
            }
        }

        public ReportsView CurrentView
        {
            get { return currentView; }
            set
            {
                currentView = value;
                NotifyPropertyChanged("CurrentView");
            }
        }

        public ReportData CurrentReport
        {
            get { return currentReport; }
            set
            {
                currentReport = value;
                NotifyPropertyChanged("CurrentReport");
            }
        }

        public void NotifyPropertyChanged(string property)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }
    }
}
