/*
 * Shows enum values as localized text and reads them back, using resource keys of the form
 * enum_{TypeName}_{ValueName}.
 */
using AbpiMdApp.Enums;
using System;
using System.Windows.Data;

namespace AbpiMdApp.Converters
{
    public class EnumToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is null)
            {
                return null;
            }

            // The enum type comes from the parameter, which must be a Type, and the value's name
            // completes the key.
            return Localization.Get($"enum_{((Type)parameter).Name}_{value}");
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string stringValue = (string)value;
            // The reverse lookup localizes every value of the target type and returns the first
            // whose text matches. If nothing matches, it throws ArgumentException.
            foreach (var enumValue in Enum.GetValues(targetType))
            {
                if (stringValue == Localization.Get($"enum_{targetType.Name}_{enumValue}"))
                {
                    return enumValue;
                }
            }
            throw new ArgumentException(null, paramName: nameof(value));
        }
    }
}
