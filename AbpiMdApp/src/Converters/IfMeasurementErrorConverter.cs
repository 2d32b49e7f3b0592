/*
 * Displays a single blood-pressure or heart-rate value from a multi-binding, or the error message
 * that invalidates it. values[0] is the reading and values[1] is its error number. The parameter
 * packs a format string and a reading kind as "format/kind". A zero error number shows the
 * reading. A nonzero one is expanded by ErrorData into MeasurementErrors and checked first against
 * general failures, then against the flag for this kind only. Any bad cast or split failure inside
 * the try yields null.
 */
using System;
using System.Linq;
using System.Windows.Data;
using System.Collections.Generic;

namespace AbpiMdApp.Converters
{
    public class IfMeasurementErrorConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // The parameter is split on '/', so the format itself cannot contain a slash. A
                // parameter without a slash throws IndexOutOfRangeException, and the catch returns
                // null. For example, "{0} mmHg/Systolic" gives the format "{0} mmHg" and the kind
                // "Systolic".
                string numberFormat = ((string)parameter).Split('/')[0];
                string bpType = ((string)parameter).Split('/')[1];

                string results = string.Empty;

                int errorNumber = (int)values[1];

                if (errorNumber == 0) // good measurement
                {
                    // The zero test compares text. An int 0 or a double 0.0 both print "0" and
                    // give "N/A", while a string such as "0.0" is formatted.
                    if (values[0].ToString() == "0")
                    {
                        return "N/A";
                    }
                    else return string.Format(numberFormat, values[0]);
                }
                else // bad measurement
                {
                    List<MeasurementErrors> errors = ErrorData.ErrorNumberToErrorList(errorNumber);

                    // These four general failures override the reading for every kind, in this
                    // order.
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
                    else
                    {
                        // Errors on another kind don't hide this reading. With kind "Diastolic"
                        // and only SystolicPressureError set, the diastolic value is still shown.
                        switch (bpType)
                        {
                            case "Systolic":
                                if (errors.Any(x => x == MeasurementErrors.SystolicPressureError))
                                {
                                    results = ErrorData.ErrorNumberToErrorString((int)MeasurementErrors.SystolicPressureError);

                                }
                                else
                                    return string.Format(numberFormat, values[0]);
                                break;
                            case "Diastolic":
                                if (errors.Any(x => x == MeasurementErrors.DiastolicPressureError))
                                {
                                    results = ErrorData.ErrorNumberToErrorString((int)MeasurementErrors.DiastolicPressureError);

                                }
                                else
                                    return string.Format(numberFormat, values[0]);
                                break;
                            case "Mean":
                                if (errors.Any(x => x == MeasurementErrors.MeanPressureError))
                                {
                                    results = ErrorData.ErrorNumberToErrorString((int)MeasurementErrors.MeanPressureError);

                                }
                                else
                                    return string.Format(numberFormat, values[0]);
                                break;
                            case "HeartRate":
                                if (errors.Any(x => x == MeasurementErrors.HeartRateError))
                                {
                                    results = ErrorData.ErrorNumberToErrorString((int)MeasurementErrors.HeartRateError);

                                }
                                else
                                    return string.Format(numberFormat, values[0]);
                                break;
                            // An unknown kind matches no case, so the empty results string is
                            // returned and the binding shows nothing.
                            default:
                                break;
                        }
                    }

                    return results;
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
