/*
 * Turns an ankle-brachial index and the error numbers of the arm and ankle measurements into the
 * text a multi-binding shows. It expects values[0] as the index, values[1] as the brachial error
 * number and values[2] as the ankle error number, with the converter parameter as a composite
 * format string. A clean measurement shows the formatted index. Otherwise ErrorData turns each
 * number into a list of MeasurementErrors, and one error message is picked by priority. A bad cast
 * or format inside the try yields null instead of an exception.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Data;
using System.Collections.Generic;
using System.Globalization;

namespace AbpiMdApp.Converters
{
    public class ABPIMeasurementErrorConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {

            // Only the index is checked for UnsetValue. An unset error value fails its int cast
            // below and is caught, so it also gives null.
            if (values[0] == DependencyProperty.UnsetValue)
            {
                return null;
            }

            // The parameter is not checked. A null format makes string.Format throw inside the
            // try, which gives null.
            string numberFormat = (string)parameter;
            
            try
            {
                int brachialError = (int)values[1];
                int ankleError = (int)values[2];

                string results = string.Empty;

                // The index is shown only when neither the arm nor the ankle has an error. It is
                // parsed with the invariant culture, and an unparsable or zero value gives "N/A".
                if (brachialError == 0 && ankleError == 0) // good measurement
                {

                    if (float.TryParse(values[0].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture,  out var value))
                    {
                        if (value == 0)
                        {
                            return "N/A";
                        }
                        else return string.Format(numberFormat, values[0]);
                    }
                    else
                    {
                        return "N/A";
                    }

                    
                }
                else // bad measurement
                {
                    List<MeasurementErrors> brachialErrors = ErrorData.ErrorNumberToErrorList(brachialError);
                    List<MeasurementErrors> ankleErrors = ErrorData.ErrorNumberToErrorList(ankleError);

                    // The heart-rate message is set first but has the lowest priority, because any
                    // flag in the chain below overwrites it. For example, a brachial list with
                    // HeartRateError and an ankle list with NoOscillations shows the
                    // NoOscillations message.
                    if (brachialErrors.Any(x => x == MeasurementErrors.HeartRateError) || ankleErrors.Any(x => x == MeasurementErrors.HeartRateError))
                    {
                        results = ErrorData.ErrorNumberToErrorString((int)MeasurementErrors.HeartRateError);
                    }

                    // An error on the arm or the ankle blanks the index. The first matching flag in
                    // this order decides which single message is shown.
                    if (brachialErrors.Any(x => x == MeasurementErrors.AnomalyDetected) || ankleErrors.Any(x => x == MeasurementErrors.AnomalyDetected))
                    {
                        results = ErrorData.ErrorNumberToErrorString((int)MeasurementErrors.AnomalyDetected);
                    }
                    else if (brachialErrors.Any(x => x == MeasurementErrors.NoOscillations) || ankleErrors.Any(x => x == MeasurementErrors.NoOscillations))
                    {
                        results = ErrorData.ErrorNumberToErrorString((int)MeasurementErrors.NoOscillations);
                    }
                    else if (brachialErrors.Any(x => x == MeasurementErrors.Underinflated) || ankleErrors.Any(x => x == MeasurementErrors.Underinflated))
                    {
                        results = ErrorData.ErrorNumberToErrorString((int)MeasurementErrors.Underinflated);
                    }
                    else if (brachialErrors.Any(x => x == MeasurementErrors.SpikeDetected) || ankleErrors.Any(x => x == MeasurementErrors.SpikeDetected))
                    {
                        results = ErrorData.ErrorNumberToErrorString((int)MeasurementErrors.SpikeDetected);
                    }
                    else if (brachialErrors.Any(x => x == MeasurementErrors.AbpiIndexError) || ankleErrors.Any(x => x == MeasurementErrors.AbpiIndexError))
                    {
                        results = ErrorData.ErrorNumberToErrorString((int)MeasurementErrors.AbpiIndexError);
                    }
                    else if (brachialErrors.Any(x => x == MeasurementErrors.SystolicPressureError) || ankleErrors.Any(x => x == MeasurementErrors.SystolicPressureError))
                    {
                        results = ErrorData.ErrorNumberToErrorString((int)MeasurementErrors.SystolicPressureError);
                    }
                    else if (results == string.Empty)
                        return string.Format(numberFormat, values[0]);


                    // This returns the heart-rate message when no chain flag matched, or else a
                    // chain message. When neither list holds a checked flag and results is still
                    // empty, the index was already returned above, formatted from values[0] as
                    // given rather than from a parsed float.
                    return results;
                }
            }
            catch
            {
                return null;
            }

        }
        /// <summary>
        /// The converter is one-way, and ConvertBack throws, so bindings must not write back.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
