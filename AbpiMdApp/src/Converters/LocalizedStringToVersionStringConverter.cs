/*
 * Fills the {0} placeholder of a localized text with the executing assembly's version as
 * Major.Minor.Build, dropping the revision.
 */
using System;
using System.Reflection;

using System.Windows.Data;

namespace AbpiMdApp.Converters
{
    [ValueConversion(sourceType: typeof(string), targetType: typeof(string))]
    public class LocalizedStringToVersionStringConverter : IValueConverter
    {
        public object Convert(object value, Type target, object parameter, System.Globalization.CultureInfo culture)
        {
            Version v = Assembly.GetExecutingAssembly().GetName().Version;
            // The bound value must be a format string. There is no catch, so a null value makes
            // string.Format throw and a non-string value fails the cast.
            return string.Format((string)value, $"{v.Major}.{v.Minor}.{v.Build}");
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
