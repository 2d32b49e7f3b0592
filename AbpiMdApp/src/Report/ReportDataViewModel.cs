/*
 * Holds one ReportData for binding, raising change notification when it is replaced, and saves it
 * through DataSerializer keyed by the report's Id.
 */
using System;
using System.ComponentModel;

namespace AbpiMdApp.Report
{
    public class ReportDataViewModel : INotifyPropertyChanged
    {
        private ReportData reportData;

        public ReportDataViewModel(ReportData data)
        {
            ReportData = data;
        }

        /// <summary>
        /// Marks the event's backing field NonSerialized so subscribed handlers are left out when
        /// the object is serialized.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        public ReportData ReportData
        {
            get { return reportData; }
            set
            {
                reportData = value;
                NotifyPropertyChanged("ReportData");
            }
        }

        public void SaveData()
        {
            // ReportData must be non-null here, since its Id is read for the key.
            DataSerializer.SaveObject<ReportData>(ReportData, ReportData.Id, "", null);
        }

        public void NotifyPropertyChanged(string property)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }
    }
}
