/*
 * Renders the patient data of a GDT test request as multi-line text for display. Anything that is
 * not a NewTestRequestObject, including null, shows "None".
 */
using GDTParser.V21;
using System;
using System.Windows.Data;

namespace AbpiMdApp.Converters
{
    public class GDTInputToViewConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if(value is NewTestRequestObject)
            {
                NewTestRequestObject request = value as NewTestRequestObject;

                string patient = string.Empty;

                if (!string.IsNullOrEmpty(request.PatientPrefix))
                {
                    patient += request.PatientPrefix + " ";
                }

                // The name line comes after an optional prefix and space, and puts PatientName
                // before PatientFirstName. Its labels are fixed English text and are not
                // localized.
                patient += "Name:\t" + request.PatientName + " " + request.PatientFirstName + Environment.NewLine;

                if(request.PatientDateOfBirth != null)
                {
                    // The date of birth uses the current culture's short date format and is left
                    // out when null.
                    patient += "Date of birth:\t" + request.PatientDateOfBirth?.ToShortDateString() + Environment.NewLine;
                }

                if (!string.IsNullOrEmpty(request.PatientSocialSecurityNumber))
                {
                    // This is the last line, so it gets no trailing newline. If the number is
                    // empty, the previous line's newline stays at the end.
                    patient += "Social security number:\t" + request.PatientSocialSecurityNumber;
                }

                return patient;
            }
            else
            {
                return "None";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
