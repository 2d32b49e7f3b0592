/*
 * Maps a bool to Visibility, with the string parameter choosing the direction.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace AbpiMdApp.Converters
{
    [ValueConversion(sourceType: typeof(bool), targetType: typeof(Visibility))]

    public class BoolToVisibilityMultiConverter : IValueConverter
    {
        public object Convert(object value, Type target, object parameter, System.Globalization.CultureInfo culture)
        {
            // A parameter of "true" in any letter case inverts the mapping, so false becomes
            // Visible. Any other text keeps true as Visible. A null parameter throws on ToUpper.
            // Hidden is used rather than Collapsed, so the element keeps its layout space.
            if (((string)parameter).ToUpper() == "TRUE")
            {
                if (!(bool)value)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Hidden;
                }
            }
            else
            {
                if ((bool)value)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Hidden;
                }
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
