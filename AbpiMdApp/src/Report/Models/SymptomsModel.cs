using ProtoBuf;

namespace AbpiMdApp.Report.Models
{
    /// <summary>
    /// The patient's symptoms and where they are felt, one per Symptom_ and SymptomLocation_ entry
    /// of the Reports strings. Set by the report options and printed where true.
    /// </summary>
    [ProtoContract]
    public class SymptomsModel : PropertyChangedTemplate, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// The first five flags are symptoms, the other eight their left and right locations. Every
        /// setter raises PropertyChanged even when the value does not change.
        /// </summary>
        private bool gangrene;
        private bool intermittentClaudication;
        private bool numbness;
        private bool restPain;
        private bool ulceration;
        private bool buttocksLeft;
        private bool buttocksRight;
        private bool calfLeft;
        private bool calfRight;
        private bool footLeft;
        private bool footRight;
        private bool thighLeft;
        private bool thighRight;

        /// <summary>
        /// Tags 1 to 13 are the saved form; new flags need new numbers, and existing ones must keep
        /// theirs to read archived reports.
        /// </summary>
        [ProtoMember(1)]
        public bool Gangrene { get => gangrene; set { gangrene = value; NotifyPropertyChanged(); } }
        [ProtoMember(2)]
        public bool IntermittentClaudication { get => intermittentClaudication; set { intermittentClaudication = value; NotifyPropertyChanged(); } }
        [ProtoMember(3)]
        public bool Numbness { get => numbness; set { numbness = value; NotifyPropertyChanged(); } }
        [ProtoMember(4)]
        public bool RestPain { get => restPain; set { restPain = value; NotifyPropertyChanged(); } }
        [ProtoMember(5)]
        public bool Ulceration { get => ulceration; set { ulceration = value; NotifyPropertyChanged(); } }
        /// <summary>
        /// Locations are independent of symptoms: nothing here requires a symptom for a location or
        /// the reverse.
        /// </summary>
        [ProtoMember(6)]
        public bool ButtocksLeft { get => buttocksLeft; set { buttocksLeft = value; NotifyPropertyChanged(); } }
        [ProtoMember(7)]
        public bool ButtocksRight { get => buttocksRight; set { buttocksRight = value; NotifyPropertyChanged(); } }
        [ProtoMember(8)]
        public bool CalfLeft { get => calfLeft; set { calfLeft = value; NotifyPropertyChanged(); } }
        [ProtoMember(9)]
        public bool CalfRight { get => calfRight; set { calfRight = value; NotifyPropertyChanged(); } }
        [ProtoMember(10)]
        public bool FootLeft { get => footLeft; set { footLeft = value; NotifyPropertyChanged(); } }
        [ProtoMember(11)]
        public bool FootRight { get => footRight; set { footRight = value; NotifyPropertyChanged(); } }
        [ProtoMember(12)]
        public bool ThighLeft { get => thighLeft; set { thighLeft = value; NotifyPropertyChanged(); } }
        [ProtoMember(13)]
        public bool ThighRight { get => thighRight; set { thighRight = value; NotifyPropertyChanged(); } }
    }
}
