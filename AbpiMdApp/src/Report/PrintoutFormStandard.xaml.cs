/*
 * Standard printable form whose XAML binds to the PrintoutFormViewModel in its Model dependency
 * property; GetCopy hands PrintoutFormBase a new instance sharing that model to lay out for PDF or
 * printing.
 */
using System.ComponentModel;
using System.Windows;

namespace AbpiMdApp.Report
{
    public partial class PrintoutFormStandard : PrintoutFormBase, INotifyPropertyChanged
    {
        public static DependencyProperty ModelProperty = DependencyProperty.Register("Model", typeof(PrintoutFormViewModel), typeof(PrintoutFormStandard), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public PrintoutFormStandard()
        {
            // Binding against itself lets the XAML reach Model directly.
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
            return new PrintoutFormStandard { Model = Model };
        }
    }
}
