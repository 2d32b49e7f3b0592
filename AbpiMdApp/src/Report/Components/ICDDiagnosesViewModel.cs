using System.Collections.Generic;
using ProtoBuf;

namespace AbpiMdApp.Report.Components
{
    /// <summary>
    /// Up to three ICD-10 diagnoses of the report, chosen from List. Serves the report options
    /// (List filled) and the printout (the three chosen only).
    /// </summary>
    [ProtoContract(SkipConstructor = true)]
    public class ICDDiagnosesViewModel : PropertyChangedTemplate, System.ComponentModel.INotifyPropertyChanged
    {
        private ICDDiagnosis first;
        private ICDDiagnosis second;
        private ICDDiagnosis third;

        /// <summary>
        /// True fills List: "no diagnosis" first, then the ICD-10-CM diagnoses the ICD_ entries of
        /// the Reports strings name, peripheral arterial disease and diabetes with circulatory
        /// complications. No diagnosis is chosen yet.
        /// </summary>
        public ICDDiagnosesViewModel(bool initialize)
        {
            if (initialize)
            {
                List = new List<ICDDiagnosis>
                {
                    new ICDDiagnosis { Title = Localization.Reports.Get("ICD_NONE") },
                    new ICDDiagnosis { Code = "I70.219", Title = "Atherosclerosis of native arteries of extremities with intermittent claudication, unspecified extremity" },
                    new ICDDiagnosis { Code = "I70.229", Title = "Atherosclerosis of native arteries of extremities with rest pain, unspecified extremity" },
                    new ICDDiagnosis { Code = "I70.25", Title = "Atherosclerosis of native arteries of other extremities with ulceration" },
                    new ICDDiagnosis { Code = "I70.269", Title = "Atherosclerosis of native arteries of extremities with gangrene, unspecified extremity" },
                    new ICDDiagnosis { Code = "I70.299", Title = "Other atherosclerosis of native arteries of extremities, unspecified extremity" },
                    new ICDDiagnosis { Code = "I72.4", Title = "Aneurysm of artery of lower extremity" },
                    new ICDDiagnosis { Code = "I73.9", Title = "Peripheral vascular disease, unspecified" },
                    new ICDDiagnosis { Code = "E09.59", Title = "Drug or chemical induced diabetes mellitus with other circulatory complications" },
                    new ICDDiagnosis { Code = "E10.59", Title = "Type 1 diabetes mellitus with other circulatory complications" },
                    new ICDDiagnosis { Code = "E11.59", Title = "Type 2 diabetes mellitus with other circulatory complications" },
                    new ICDDiagnosis { Code = "E13.59", Title = "Other specified diabetes mellitus with other circulatory complications" },
                };
            }
        }

        public ICDDiagnosesViewModel(ICDDiagnosis first, ICDDiagnosis second, ICDDiagnosis third)
        {
            First = first;
            Second = second;
            Third = third;
        }

        public IEnumerable<ICDDiagnosis> List { get; set; }
        [ProtoMember(1)]
        public ICDDiagnosis First { get => first; set { first = value; NotifyPropertyChanged(); } }
        [ProtoMember(2)]
        public ICDDiagnosis Second { get => second; set { second = value; NotifyPropertyChanged(); } }
        [ProtoMember(3)]
        public ICDDiagnosis Third { get => third; set { third = value; NotifyPropertyChanged(); } }
    }

    /// <summary>
    /// One ICD-10 diagnosis; "no diagnosis" has no Code.
    /// </summary>
    [ProtoContract]
    public class ICDDiagnosis
    {
        [ProtoMember(1)]
        public string Code { get; set; }
        [ProtoMember(2)]
        public string Title { get; set; }
    }
}
