namespace AbpiMdApp.Report.Components
{
    /// <summary>
    /// The printout's institution: a copy of the institution data with the report's operator.
    /// </summary>
    public class InstitutionDataViewModel : InstitutionDataModel
    {
        public InstitutionDataViewModel(InstitutionData institution) : base(institution)
        {
        }
    }
}
