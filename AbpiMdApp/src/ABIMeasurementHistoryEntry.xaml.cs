using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AbpiMdApp
{
    /// <summary>
    /// ABI Measurement history
    /// </summary>
    public partial class ABIMeasurementHistoryEntry : UserControl
    {
        /// <summary>
        /// Event handler for delete (trash) mouse click
        /// </summary>
        public event RoutedEventHandler MeasurementDeleteClick;
        /// <summary>
        /// Event handler for export click event 
        /// </summary>
        public event RoutedEventHandler MeasurementExportClick;
        /// <summary>
        /// Event handler for PWV
        /// </summary>
        public event RoutedEventHandler CalculatePWVClick;

        /// <summary>
        /// Event handler for DCBP
        /// </summary>
        public event RoutedEventHandler CalculateDCBPClick;

        // Details Clicked
        /// <summary>
        /// Event handler for details click event
        /// </summary>
        public event RoutedEventHandler MeasurementDetailsClick;

        public ABIMeasurementHistoryEntry()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Delete, export and details listen on PreviewMouseUp, the tunneling pass, so they still
        /// fire when an element inside the button marks the release handled. The mouse args are
        /// forwarded unchanged.
        /// </summary>
        private void Delete_Click(object sender, MouseButtonEventArgs e)
        {
            // The sender passed on is the clicked ContentControl, not this entry.
            MeasurementDeleteClick?.Invoke(sender, e);
        }

        private void Export_Click(object sender, MouseButtonEventArgs e)
        {
            MeasurementExportClick?.Invoke(sender, e);
        }

        private void Details_Click(object sender, MouseButtonEventArgs e)
        {
            MeasurementDetailsClick?.Invoke(sender, e);
        }

        /// <summary>
        /// The calculate buttons use bubbling MouseUp instead, so a child that handles the release
        /// stops these events.
        /// </summary>
        private void CalculateDCBP_Click(object sender, RoutedEventArgs e)
        {
            CalculateDCBPClick?.Invoke(sender, e);
        }

        private void CalculatePWV_Click(object sender, RoutedEventArgs e)
        {
            CalculatePWVClick?.Invoke(sender, e);
        }
    }
}
