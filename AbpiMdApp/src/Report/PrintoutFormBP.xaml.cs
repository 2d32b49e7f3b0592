/*
 * Printable form bound to a PrintoutFormViewModel through its Model dependency property; GetCopy
 * supplies PrintoutFormBase with a new instance sharing that model for PDF export or printing.
 */
using System.ComponentModel;
using System.Windows;

namespace AbpiMdApp.Report
{
    public partial class PrintoutFormBP : PrintoutFormBase, INotifyPropertyChanged
    {
        public static DependencyProperty ModelProperty = DependencyProperty.Register("Model", typeof(PrintoutFormViewModel), typeof(PrintoutFormBP), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public PrintoutFormBP()
        {
            DataContext = this;
            InitializeComponent();
        }

        public PrintoutFormViewModel Model
        {
            get { return (PrintoutFormViewModel)GetValue(ModelProperty); }
            set { SetValue(ModelProperty, value); }
        }

        public override PrintoutFormBase GetCopy()
        {
            // The copy shares the same model reference, so it prints the same data.
            return new PrintoutFormBP { Model = Model };
        }
    }
}
