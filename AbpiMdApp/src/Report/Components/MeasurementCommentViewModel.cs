namespace AbpiMdApp.Report.Components
{
    public class MeasurementCommentViewModel
    {
        /// <summary>
        /// Holds the report's MeasurementDescription as a string; later edits there do not reach
        /// it.
        /// </summary>
        public string Comment { get; set; }
    }
}
