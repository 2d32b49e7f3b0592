/*
 * Second printable page form, bound through its Model dependency property to a
 * PrintoutFormViewModel; GetCopy returns a new instance with the same model so PrintoutFormBase
 * can lay it out on a fixed page.
 */
using System.ComponentModel;
using System.Windows;

namespace AbpiMdApp.Report
{
    public partial class PrintoutFormAdvanced_Page2 : PrintoutFormBase, INotifyPropertyChanged
    {
        public static DependencyProperty ModelProperty = DependencyProperty.Register("Model", typeof(PrintoutFormViewModel), typeof(PrintoutFormAdvanced_Page2), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public PrintoutFormAdvanced_Page2()
        {
            // DataContext is set to itself before InitializeComponent so bindings resolve against
            // Model.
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
            return new PrintoutFormAdvanced_Page2 { Model = Model };
        }
    }
}
