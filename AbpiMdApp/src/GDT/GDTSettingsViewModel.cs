/*
 * Holds the GDT exchange settings: an input path, an output path, an enabled flag and a sync mode.
 * These are persisted through protobuf-net members 1 to 4 and exposed to WPF bindings through
 * INotifyPropertyChanged. The enabled flag, the error text and the error visibility are all
 * derived from the two paths, so each path setter also raises change notifications for them. A
 * path is valid when its directory exists. It is invalid when it cannot be parsed or has no file
 * name, and it is unresolved (null) when its directory is missing.
 */
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Windows;

namespace AbpiMdApp.GDT
{
    [Serializable]
    [ProtoContract]
    public class GDTSettingsViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Paths start empty, and new FileInfo("") throws, so a fresh instance reports both paths
        /// as invalid.
        /// </summary>
        private string inputFilePath = string.Empty;
        private string outputFilePath = string.Empty;
        /// <summary>
        /// The stored flag can stay true after a path becomes invalid. The getter hides it until
        /// both paths are valid again.
        /// </summary>
        private bool _GDTEnabled;
        [ProtoMember(1)]
        public string InputFilePath
        {
            get { return inputFilePath; }
            set
            {
                // The dependent notifications are raised even when SetField found the value
                // unchanged.
                SetField(ref inputFilePath, value, nameof(InputFilePath));
                OnPropertyChanged(nameof(IsValidInputFileName));
                OnPropertyChanged(nameof(GDTEnabled));
                OnPropertyChanged(nameof(ErrorMessage));
                OnPropertyChanged(nameof(ErrorMessageVisibility));
            }
        }
        [ProtoMember(2)]
        public string OutputFilePath
        {
            get { return outputFilePath; }
            set
            {
                SetField(ref outputFilePath, value, nameof(OutputFilePath));

                OnPropertyChanged(nameof(IsValidOutputFileName));
                OnPropertyChanged(nameof(GDTEnabled));
                OnPropertyChanged(nameof(ErrorMessage));
                OnPropertyChanged(nameof(ErrorMessageVisibility));
            }
        }
        [ProtoMember(3)]
        public bool GDTEnabled
        {
            // The comparison with true is needed because validity is bool?. A missing directory
            // (null) counts as not valid.
            get { return (IsValidInputFileName == true) && (IsValidOutputFileName == true) ? _GDTEnabled : false; }
            set
            {
                // True is stored only if both paths are valid at the moment of assignment. For
                // example, enabling before the paths are set stores false, and setting the paths
                // afterwards does not turn the flag back on.
                if ((IsValidInputFileName == true) && (IsValidOutputFileName == true) && value) SetField(ref _GDTEnabled, value, nameof(GDTEnabled));
                else SetField(ref _GDTEnabled, false, nameof(GDTEnabled));

            }
        }
        /// <summary>
        /// Equality looks only at Enumerator and ignores Description. SetField therefore treats a
        /// new instance with the same Enumerator as unchanged and raises nothing, and a
        /// deserialized SyncType equals the matching entry of GDTSyncTypes.
        /// </summary>
        [ProtoContract]
        public class GDTSyncType
        {
            [ProtoMember(1)]
            public string Description { get; set; }
            [ProtoMember(2)]
            public int Enumerator { get; set; }
            public override bool Equals(object obj)
            {
                return obj is GDTSyncType && Enumerator == ((GDTSyncType)obj).Enumerator;
            }
            public override int GetHashCode()
            {
                return Enumerator.GetHashCode();
            }
        }

        public enum GDTSyncTypeEnum
        {
            AutomaticOnMeasurementEnd = 0,
            Manual = 1
        }

        private GDTSyncType syncType = new GDTSyncType { Description = "Automatic on measurement end.", Enumerator = (int)GDTSyncTypeEnum.AutomaticOnMeasurementEnd };
        /// <summary>
        /// A static list shared by every instance, with one entry for each GDTSyncTypeEnum value.
        /// </summary>
        private static readonly ObservableCollection<GDTSyncType> _GDTSyncTypes = new ObservableCollection<GDTSyncType>()
        {
            new GDTSyncType { Description = "Automatic on measurement end.", Enumerator = (int)GDTSyncTypeEnum.AutomaticOnMeasurementEnd },
            new GDTSyncType { Description = "Manual", Enumerator = (int)GDTSyncTypeEnum.Manual }
        };
        [ProtoMember(4)]
        public GDTSyncType SyncType
        {
            get { return syncType; }
            set { SetField(ref syncType, value, nameof(SyncType)); }
        }
        public ObservableCollection<GDTSyncType> GDTSyncTypes
        {
            get { return _GDTSyncTypes; }
        }



        /// <summary>
        /// NonSerialized keeps subscribed handlers out of binary serialization. The event has no
        /// ProtoMember, so protobuf-net does not write it either.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// Returns false and raises nothing when the default comparer finds the values equal.
        /// Otherwise it stores the value and notifies under the given name.
        /// </summary>
        protected bool SetField<T>(ref T field, T value, string propertyName)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        /// <summary>
        /// The messages are joined with no separator. The result is empty only when both paths are
        /// valid.
        /// </summary>
        public string ErrorMessage
        {
            get
            {
                string ErrorMessages = "";
                if (IsValidFileName(InputFilePath) == null)
                    ErrorMessages += Localization.Get("GDTInputFileNonexistent");
                else if (IsValidFileName(InputFilePath) == false)
                    ErrorMessages += Localization.Get("GDTInputFileInvalid");
                if (IsValidFileName(OutputFilePath) == null)
                    ErrorMessages += Localization.Get("GDTOutputFileNonexistent");
                else if (IsValidFileName(OutputFilePath) == false)
                    ErrorMessages += Localization.Get("GDTOutputFileInvalid");
                return ErrorMessages;
            }
        }

        /// <summary>
        /// Hidden, unlike Collapsed, keeps the message's layout space while it is not shown.
        /// </summary>
        public Visibility ErrorMessageVisibility => ((IsValidInputFileName == true) && (IsValidOutputFileName == true)) ? Visibility.Hidden : Visibility.Visible;

        public bool? IsValidInputFileName
        {
            get
            {
                return IsValidFileName(InputFilePath);

            }
        }

        public bool? IsValidOutputFileName
        {
            get
            {
                return IsValidFileName(OutputFilePath);

            }
        }

        /// <summary>
        /// The file itself need not exist, only its directory. For example, a path ending in a
        /// separator has an empty Name and gives false, while a file in a missing folder gives
        /// null. Null, empty or malformed paths throw inside FileInfo and give false.
        /// </summary>
        private bool? IsValidFileName(string FileName)
        {
            try
            {
                FileInfo fi = new FileInfo(FileName);
                if (String.IsNullOrWhiteSpace(fi.Name))
                    return false;
                if (fi.Directory.Exists)
                    return true;
            }
            catch
            {
                return false;
            }
            return null;
        }
    }
}
