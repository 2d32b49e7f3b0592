using System;
using System.IO;
using AbpiMdApp.Report.Interfaces;
using ProtoBuf;

namespace AbpiMdApp.Settings
{
    /// <summary>
    /// Instance face of GlobalAppSettings: every property reads and writes the static value, and
    /// every change there is raised here too. Any instance, loaded or new, shows the same values.
    /// </summary>
    [ProtoContract]
    public class GlobalAppSettingsViewModel : PropertyChangedTemplate, System.ComponentModel.INotifyPropertyChanged
    {
        public GlobalAppSettingsViewModel()
        {
            GlobalAppSettings.PropertyChanged += (s, e) => NotifyPropertyChanged(this, e);
        }

        /// <summary>
        /// Raised after the measurement files have been moved to a new measurements folder.
        /// </summary>
        public event EventHandler MeasurementFilesTransfered;

        [ProtoMember(1)]
        public bool DCBPEnabled { get => GlobalAppSettings.DCBPEnabled; set => GlobalAppSettings.DCBPEnabled = value; }
        [ProtoMember(2)]
        public bool PWVEnabled { get => GlobalAppSettings.PWVEnabled; set => GlobalAppSettings.PWVEnabled = value; }
        [ProtoMember(3)]
        public bool DisableCloudSync { get => GlobalAppSettings.DisableCloudSync; set => GlobalAppSettings.DisableCloudSync = value; }
        [ProtoMember(4)]
        public bool PrintBlackAndWhiteOnly { get => GlobalAppSettings.PrintBlackAndWhiteOnly; set => GlobalAppSettings.PrintBlackAndWhiteOnly = value; }
        [ProtoMember(5)]
        public ReportType DefaultReportType { get => GlobalAppSettings.DefaultReportType; set => GlobalAppSettings.DefaultReportType = value; }
        [ProtoMember(6)]
        public string MeasurementsFolderPath { get => GlobalAppSettings.MeasurementsFolderPath; set => GlobalAppSettings.MeasurementsFolderPath = value; }

        /// <summary>
        /// Reads as the measurements folder. Setting another folder moves every file of the
        /// measurements folder, subfolders included, there, makes it the measurements folder and
        /// raises MeasurementFilesTransfered. A file that already exists there stops the move with
        /// an exception: the files moved so far stay moved and the measurements folder is kept.
        /// </summary>
        public string TempMeasurementsFolderPath
        {
            get => MeasurementsFolderPath;
            set
            {
                if (string.IsNullOrWhiteSpace(value) || Path.GetFullPath(value) == Path.GetFullPath(MeasurementsFolderPath))
                    return;
                if (Directory.Exists(MeasurementsFolderPath))
                {
                    foreach (string file in Directory.GetFiles(MeasurementsFolderPath, "*", SearchOption.AllDirectories))
                    {
                        string target = Path.Combine(value, file.Substring(MeasurementsFolderPath.Length).TrimStart(Path.DirectorySeparatorChar));
                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                        File.Move(file, target);
                    }
                }
                MeasurementsFolderPath = value;
                MeasurementFilesTransfered?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
