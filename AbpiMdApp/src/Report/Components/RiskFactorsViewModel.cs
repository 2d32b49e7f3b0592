using AbpiMdApp.Report.Models;
using ProtoBuf;

namespace AbpiMdApp.Report.Components
{
    /// <summary>
    /// Serves the report options and the printout alike; both share the one RiskFactorsModel.
    /// </summary>
    [ProtoContract(SkipConstructor = true)]
    public class RiskFactorsViewModel
    {
        public RiskFactorsViewModel(RiskFactorsModel model)
        {
            RiskFactorsModel = model;
        }

        [ProtoMember(1)]
        public RiskFactorsModel RiskFactorsModel { get; set; }
    }
}
