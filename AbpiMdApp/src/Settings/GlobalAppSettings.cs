using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using AbpiMdApp.Report.Interfaces;

namespace AbpiMdApp.Settings
{
    /// <summary>
    /// The program's settings, one set of values for the whole process. GlobalAppSettingsViewModel
    /// is the instance face of the same values, for binding and for saving.
    /// </summary>
    public static class GlobalAppSettings
    {
        private static bool dcbpEnabled;
        private static bool pwvEnabled;
        private static bool disableCloudSync;
        private static bool printBlackAndWhiteOnly;
        // Standard report (Value 0) until another default is chosen.
        private static ReportType defaultReportType = new ReportType();
        private static string measurementsFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "PelraDex Measurements");

        /// <summary>
        /// Raised with a null sender on every set, whether or not the value changed.
        /// </summary>
        public static event PropertyChangedEventHandler PropertyChanged;

        public static bool DCBPEnabled { get => dcbpEnabled; set => Set(ref dcbpEnabled, value); }
        public static bool PWVEnabled { get => pwvEnabled; set => Set(ref pwvEnabled, value); }
        public static bool DisableCloudSync { get => disableCloudSync; set => Set(ref disableCloudSync, value); }
        public static bool PrintBlackAndWhiteOnly { get => printBlackAndWhiteOnly; set => Set(ref printBlackAndWhiteOnly, value); }
        public static ReportType DefaultReportType { get => defaultReportType; set => Set(ref defaultReportType, value); }
        public static string MeasurementsFolderPath { get => measurementsFolderPath; set => Set(ref measurementsFolderPath, value); }

        private static void Set<T>(ref T field, T value, [CallerMemberName] string property = null)
        {
            field = value;
            PropertyChanged?.Invoke(null, new PropertyChangedEventArgs(property));
        }
    }
}
