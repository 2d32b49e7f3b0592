using AbpiMdApp.Report.Models;
using ProtoBuf;

namespace AbpiMdApp.Report.Interfaces
{
    /// <summary>
    /// The symptoms part of the report options. The printout shares the same SymptomsModel.
    /// </summary>
    [ProtoContract(SkipConstructor = true)]
    public class ReportSymptomsViewModel
    {
        /// <summary>
        /// True starts with a new SymptomsModel with no symptom set; false leaves it null.
        /// </summary>
        public ReportSymptomsViewModel(bool initialize)
        {
            if (initialize)
                SymptomsModel = new SymptomsModel();
        }

        [ProtoMember(1)]
        public SymptomsModel SymptomsModel { get; set; }
    }
}
