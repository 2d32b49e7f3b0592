/*
 * Formats the DCBP result and its SPAMP companion for display, or returns an error text. It reads
 * a multi-binding of values[0] as the DCBP value, values[1] as an error number and values[2] as
 * SPAMP stored as a float. The sentinel checks come first, so a -100 or -200 from DCBP.getDCBP
 * wins over the error number. After that, a clean measurement is formatted and a bad one is mapped
 * through ErrorData to one message by priority.
 */
using AbpiMdApp.Enums;
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace AbpiMdApp.Converters
{
    public class ALAMFormatConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // Format parameter ie "{0}{1}" 
                string numberFormat = parameter as string ?? "{0}/{1}";

                string results = string.Empty;


                int dcbp = (int)values[0];
                int errorNumber = (int)values[1];
                // SPAMP is unboxed as float and truncated, so 12.7 becomes 12. A boxed double
                // fails the unboxing, and the catch returns null. With the default format, DCBP 35
                // and SPAMP 12.7 give "35/12".
                int spampL = (int)((float)values[2]);

                // cbp == -100 -- failure to execute 
                // cbp == -200 -- impossible to load dll -> missing 
                if (dcbp == -100)
                {
                    return Localization.Get("CBPError");
                }
                else if (dcbp == -200)
                {
                    return "N/A";
                }
                else
                {
                    if (errorNumber == 0) // good measurement
                    {
                        // A zero SPAMP from a clean measurement counts as a failed calculation and
                        // shows the CBP error text.
                        if (spampL == 0)
                            return Localization.Get("CBPError");
                        else 
                            return string.Format(numberFormat, dcbp, spampL);
                    }
                    else // bad measurement
                    {
                        // Only these five flags are checked, and the first match wins. Any other
                        // flag, such as a heart-rate error on its own, falls through to the
                        // generic CBP error text.
                        var errors = ErrorData.ErrorNumberToErrorList(errorNumber);

                        if (errors.Any(x => x == MeasurementErrors.AnomalyDetected))
                        {
                            results = ErrorData.ErrorNumberToErrorString((int)MeasurementErrors.AnomalyDetected);
                        }
                        else if (errors.Any(x => x == MeasurementErrors.NoOscillations))
                        {
                            results = ErrorData.ErrorNumberToErrorString((int)MeasurementErrors.NoOscillations);
                        }
                        else if (errors.Any(x => x == MeasurementErrors.Underinflated))
                        {
                            results = ErrorData.ErrorNumberToErrorString((int)MeasurementErrors.Underinflated);
                        }
                        else if (errors.Any(x => x == MeasurementErrors.SpikeDetected))
                        {
                            results = ErrorData.ErrorNumberToErrorString((int)MeasurementErrors.SpikeDetected);
                        }
                        else if (errors.Any(x => x == MeasurementErrors.DiastolicPressureError))
                        {
                            results = ErrorData.ErrorNumberToErrorString((int)MeasurementErrors.DiastolicPressureError);
                        }
                        else
                            return Localization.Get("CBPError");

                        return results;
                    }
                }
                
            }
            catch
            {
                return null;
            }



           
        }
        /// <summary>
        /// The converter is one-way, and ConvertBack throws.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
