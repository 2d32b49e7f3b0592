using ProtoBuf;

namespace AbpiMdApp.Report.Models
{
    /// <summary>
    /// The patient's risk factors, one per RF_ entry of the Reports strings. Set by the report
    /// options and printed where true.
    /// </summary>
    [ProtoContract]
    public class RiskFactorsModel : PropertyChangedTemplate, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Every setter below raises PropertyChanged even when the value does not change. The one
        /// instance is shared by the report options and the printout.
        /// </summary>
        private bool ageAbove65;
        private bool diabetes;
        private bool heartDisease;
        private bool highBloodPressure;
        private bool highCholesterol;
        private bool increasedBodyweight;
        private bool previousCVDorCAD;
        private bool previousCVEvent;
        private bool smoking;

        /// <summary>
        /// Tags 1 to 9 are the saved form; new factors need new numbers, and existing ones must
        /// keep theirs to read archived reports.
        /// </summary>
        [ProtoMember(1)]
        public bool AgeAbove65 { get => ageAbove65; set { ageAbove65 = value; NotifyPropertyChanged(); } }
        [ProtoMember(2)]
        public bool Diabetes { get => diabetes; set { diabetes = value; NotifyPropertyChanged(); } }
        [ProtoMember(3)]
        public bool HeartDisease { get => heartDisease; set { heartDisease = value; NotifyPropertyChanged(); } }
        [ProtoMember(4)]
        public bool HighBloodPressure { get => highBloodPressure; set { highBloodPressure = value; NotifyPropertyChanged(); } }
        [ProtoMember(5)]
        public bool HighCholesterol { get => highCholesterol; set { highCholesterol = value; NotifyPropertyChanged(); } }
        [ProtoMember(6)]
        public bool IncreasedBodyweight { get => increasedBodyweight; set { increasedBodyweight = value; NotifyPropertyChanged(); } }
        [ProtoMember(7)]
        public bool PreviousCVDorCAD { get => previousCVDorCAD; set { previousCVDorCAD = value; NotifyPropertyChanged(); } }
        [ProtoMember(8)]
        public bool PreviousCVEvent { get => previousCVEvent; set { previousCVEvent = value; NotifyPropertyChanged(); } }
        [ProtoMember(9)]
        public bool Smoking { get => smoking; set { smoking = value; NotifyPropertyChanged(); } }
    }
}
