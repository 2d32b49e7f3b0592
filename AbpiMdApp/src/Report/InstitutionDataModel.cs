/*
 * Extends an InstitutionData record for display: the constructor hands the source and the new
 * instance to EntityHelper's Copy, and OperatorName adds one field that raises change notification
 * on every set.
 */
using System.ComponentModel;

namespace AbpiMdApp.Report
{
    public class InstitutionDataModel : InstitutionData, INotifyPropertyChanged
    {
        private string operatorName = string.Empty;

        public InstitutionDataModel(InstitutionData data)
        {
            Extensions.EntityHelper<InstitutionData, InstitutionDataModel>.Copy(data, this);
        }

        public string OperatorName
        {
            get { return operatorName; }
            set
            {
                operatorName = value;
                NotifyPropertyChanged("OperatorName");
            }
        }
    }
}
