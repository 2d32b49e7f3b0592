/*
 * Picks a background brush for an ankle-brachial index. The value is parsed from its string form
 * with the current culture, rounded to two decimals, and then placed in a band.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace AbpiMdApp.Converters
{
    [ValueConversion(sourceType: typeof(double), targetType: typeof(Brush))]

    public class AbpiToColorConverter : IValueConverter
    {
        public object Convert(object value, Type target, object parameter, System.Globalization.CultureInfo culture)
        {
            double abpi = double.Parse(value.ToString());
            abpi = Math.Round(abpi, 2);

            // The range 1.00 to 1.40 inclusive gets the first colour and 0.91 to 0.99 gets the
            // second. Everything else gets the third, including exactly 0.90, anything above 1.40
            // and any negative value. A null value throws on ToString.
            if(abpi <= 1.4 && abpi >= 1)
            {
                return new SolidColorBrush(Color.FromRgb(213, 226, 170));
            }
            else if(abpi < 1 && abpi > 0.9)
            {
                return new SolidColorBrush(Color.FromRgb(255,250,133));
            }
            else
            {
                return new SolidColorBrush(Color.FromRgb(226,167,161));
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
