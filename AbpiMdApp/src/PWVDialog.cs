// Stand-in for the maker's PWV_Module dialog (not available): asks for the patient's height and
// calculates the measurement's PWV. It lives in the program, not in stubs/, because it needs
// MeasurementData and the Stubs library cannot reference the program that references it.
using AbpiMdApp;
using System;
using System.Windows;
using System.Windows.Controls;
using Localization = AbpiMdApp.Localization;

namespace PWV_Module.Dialogs
{
    public class PWVDialog : Window
    {
        private readonly MeasurementData data;
        private readonly TextBox heightBox;

        public PWVDialog(MeasurementData data)
        {
            this.data = data;
            Title = Localization.Get("PWV");
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            Owner = Application.Current.MainWindow;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            heightBox = new TextBox { Text = (data.Patient.Height ?? data.PWVData.Height)?.ToString(), Width = 200, Margin = new Thickness(0, 4, 0, 8) };
            Button calculate = new Button { Content = Localization.Get("PWVDialogCalculate"), IsDefault = true, HorizontalAlignment = HorizontalAlignment.Right, Padding = new Thickness(8, 2, 8, 2) };
            calculate.Click += Calculate_Click;

            StackPanel panel = new StackPanel { Margin = new Thickness(12) };
            panel.Children.Add(new TextBlock { Text = Localization.Get("PWVEnterRequiredValues") });
            panel.Children.Add(new TextBlock { Text = Localization.Get("PWVDialogHeight"), Margin = new Thickness(0, 8, 0, 0) });
            panel.Children.Add(heightBox);
            panel.Children.Add(calculate);
            Content = panel;
        }

        /// <summary>
        /// The height is checked by PWVData's own rule (more than 20 and less than 250 cm). The dialog
        /// closes with true only once the measurement holds a PWV value.
        /// </summary>
        private void Calculate_Click(object sender, RoutedEventArgs e)
        {
            double height;
            data.PWVData.Height = double.TryParse(heightBox.Text, out height) ? height : (double?)null;
            if (!data.PWVData.HasValidRequiredInputs)
            {
                MessageBox.Show(Localization.Get("PWVEnterRequiredValues"));
                return;
            }
            try
            {
                data.CalculatePWV(height);
            }
            catch (FENLENEX.Exceptions.LeftRightLegDifferenceTooGreatException)
            {
                MessageBox.Show(Localization.Get("PWVLeftRightDistanceTooGreat"));
                return;
            }
            catch (Exception)
            {
                MessageBox.Show(Localization.Get("PWVInsufficientData"));
                return;
            }
            if (data.PWVData.HasValue)
            {
                DialogResult = true;
            }
            else
            {
                MessageBox.Show(Localization.Get("PWVUsbRequired"));
            }
        }
    }
}
