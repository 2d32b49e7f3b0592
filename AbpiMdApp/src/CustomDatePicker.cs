/*
 * Extends the date picker so its empty-text watermark shows a configurable label followed by the
 * current culture's short date pattern, and it trims parts of the default template.
 * OnApplyTemplate writes the watermark once the template parts exist. Later WatermarkText changes
 * rewrite it through the property callback.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Globalization;

namespace AbpiMdApp
{
    /// <summary>
    /// CustomDatePicker
    /// </summary>
    public class CustomDatePicker : DatePicker
    {
        public string WatermarkText
        {
            get { return (string)GetValue(WatermarkTextProperty); }
            set { SetValue(WatermarkTextProperty, value); }
        }

        /// <summary>
        /// The default label is looked up once, when the type is first initialized, so it keeps the
        /// language that was active at that moment.
        /// </summary>
        public static readonly DependencyProperty WatermarkTextProperty =
            DependencyProperty.Register(
                "WatermarkText",
                typeof(string),
                typeof(CustomDatePicker),
                new PropertyMetadata(Localization.Get("GDTDateOfBirth"), OnWatermarkPropertyChanged)
            );
        private static void OnWatermarkPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var customDatePicker = d as CustomDatePicker;
            if (customDatePicker != null)
            {
                // Before the template is applied, no text box is found here. The new value is then
                // picked up by OnApplyTemplate, which reads WatermarkText.
                var textBox = customDatePicker.GetTemplateChild("PART_TextBox") as DatePickerTextBox;
                if (textBox != null)
                {
                    var watermarkControl = textBox.Template.FindName("PART_Watermark", textBox) as ContentControl;
                    // For example, the label "Date of birth" under a culture whose pattern is
                    // "M/d/yyyy" gives "Date of birth (M/d/yyyy)".
                    watermarkControl.Content = e.NewValue?.ToString() + " (" + CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern + ")";
                }
            }
        }


        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            var textBox = GetTemplateChild("PART_TextBox") as DatePickerTextBox;
            // The text box's own template must be applied before FindName can locate the watermark
            // inside it.
            textBox.ApplyTemplate();
            var watermarkControl = textBox.Template.FindName("PART_Watermark", textBox) as ContentControl;
            watermarkControl.Content = WatermarkText + " (" + CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern + ")";

            var grid = GetTemplateChild("PART_DisabledVisual") as Grid;
            grid.ApplyTemplate();
            grid.Visibility = Visibility.Hidden;


            var button = GetTemplateChild("PART_Button") as Button;
            button.ApplyTemplate();
            button.MinWidth = 0;
        }
    }
}
