using AbpiMdApp.Report.Models;

namespace AbpiMdApp.Report.Components
{
    /// <summary>
    /// The printout's symptoms, the same SymptomsModel the report options set.
    /// </summary>
    public class SymptomsViewModel
    {
        public SymptomsViewModel(SymptomsModel model)
        {
            SymptomsModel = model;
        }

        public SymptomsModel SymptomsModel { get; }
    }
}
