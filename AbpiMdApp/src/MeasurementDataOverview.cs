/*
 * Maps measurement error values to localized descriptions and short display codes, and serializes
 * a measurement or an institution record into XML element trees. The helper and the exporter share
 * no state, and their methods can be called in any order. Both XML builders stamp the version of
 * the assembly holding this code into an AppVersion element.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace AbpiMdApp
{
    public static class MeasurementErrorHelper
    {
        /// <summary>
        /// Each named error looks up a localization key that is spelled the same as its enum
        /// member. None yields null rather than text, so callers can use null to mean no error.
        /// </summary>
        public static string GetErrorDescription(MeasurementErrors error)
        {
            switch (error)
            {
                case MeasurementErrors.NoOscillations:
                    return Localization.Get("NoOscillations");
                case MeasurementErrors.AnomalyDetected:
                    return Localization.Get("AnomalyDetected");
                case MeasurementErrors.Underinflated:
                    return Localization.Get("Underinflated");
                case MeasurementErrors.HeartRateError:
                    return Localization.Get("HeartRateError");
                case MeasurementErrors.AbpiIndexError:
                    return Localization.Get("AbpiIndexError");
                case MeasurementErrors.InflationError:
                    return Localization.Get("InflationError");
                case MeasurementErrors.DeflationTooFast:
                    return Localization.Get("DeflationTooFast");
                case MeasurementErrors.SystolicPressureError:
                    return Localization.Get("SystolicPressureError");
                case MeasurementErrors.DiastolicPressureError:
                    return Localization.Get("DiastolicPressureError");
                case MeasurementErrors.MeanPressureError:
                    return Localization.Get("MeanPressureError");
                case MeasurementErrors.SpikeDetected:
                    return Localization.Get("SpikeDetected");
                case MeasurementErrors.MeasurementTerminated:
                    return Localization.Get("MeasurementTerminated");
                case MeasurementErrors.None:
                    return null;
                // Any value not listed above, such as an integer cast to the enum outside its
                // named members, falls back to the "UnknownError" key.
                default:
                    return Localization.Get("UnknownError");
            }
        }

        /// <summary>
        /// Returns a short code for display. NoOscillations maps to "PAD" rather than an E-number,
        /// and the other errors run from E2 to E12. Unlike GetErrorDescription, None gives "N/A"
        /// here, as does any unlisted value.
        /// </summary>
        public static string GetErrorCode(MeasurementErrors error)
        {
            switch (error)
            {
                case MeasurementErrors.NoOscillations:
                    return "PAD";
                case MeasurementErrors.AnomalyDetected:
                    return "E2";
                case MeasurementErrors.Underinflated:
                    return "E3";
                case MeasurementErrors.HeartRateError:
                    return "E4";
                case MeasurementErrors.AbpiIndexError:
                    return "E5";
                case MeasurementErrors.InflationError:
                    return "E6";
                case MeasurementErrors.DeflationTooFast:
                    return "E7";
                case MeasurementErrors.SystolicPressureError:
                    return "E8";
                case MeasurementErrors.DiastolicPressureError:
                    return "E9";
                case MeasurementErrors.MeanPressureError:
                    return "E10";
                case MeasurementErrors.SpikeDetected:
                    return "E11";
                case MeasurementErrors.MeasurementTerminated:
                    return "E12";
                default:
                    return "N/A";
            }
        }
    }

    public class MeasurementExporter
    {
        /// <summary>
        /// Builds one Measurement element. A null DeviceSerial is written as "Unknown". The three
        /// end-pressure objects and MeasurementPoints are read with no null checks. Numeric values
        /// become text through the XElement content conversion, but Date and SynchronizedFromDevice
        /// use the plain ToString of their values.
        /// </summary>
        public static XElement GetMeasurementXml(MeasurementData data)
        {
            return new XElement("Measurement",
                new XElement("AppVersion", Assembly.GetExecutingAssembly().GetName().Version.ToString()),
                new XElement("Device", new XElement("Serial", data.DeviceSerial ?? "Unknown")),
                new XElement("Date", data.MeasureStart.ToString()),
                new XElement("SynchronizedFromDevice", data.Synchronized.ToString()),
                new XElement("Result",
                    new XElement("LeftAbpi", data.LeftAbpi),
                    new XElement("RightAbpi", data.RightAbpi),
                    new XElement("HeartRate", data.HeartRate),
                    new XElement("LeftPressure",
                        new XElement("Systolic", data.EndLeftAnklePressure.SystolicPressure),
                        new XElement("Diastolic", data.EndLeftAnklePressure.DiastolicPressure),
                        new XElement("Mean", data.EndLeftAnklePressure.MeanPressure)),
                    new XElement("RightPressure",
                        new XElement("Systolic", data.EndRightAnklePressure.SystolicPressure),
                        new XElement("Diastolic", data.EndRightAnklePressure.DiastolicPressure),
                        new XElement("Mean", data.EndRightAnklePressure.MeanPressure)),
                    new XElement("ArmPressure",
                        new XElement("Systolic", data.EndBrachialPressure.SystolicPressure),
                        new XElement("Diastolic", data.EndBrachialPressure.DiastolicPressure),
                        new XElement("Mean", data.EndBrachialPressure.MeanPressure)),
                    new XElement("Deflation",
                        new XElement("Start", data.DeflationStartSample),
                        new XElement("End", data.DeflationEndSample))),
                new XElement("MeasurementPoints",
                    data.MeasurementPoints.Select(point => new XElement("MeasurementPoint",
                        new XElement("Left", point.LeftAnklePressure),
                        new XElement("Right", point.RightAnklePressure),
                        new XElement("Arm", point.BrachialPressure)))));
        }

        /// <summary>
        /// Builds an Institution element from the view model's Institution, which is dereferenced
        /// with no null check. Address sits nested inside Data, while the contact fields are direct
        /// children of Institution. A null field such as Email adds no content, so it appears as an
        /// empty element.
        /// </summary>
        public static XElement GetLocationXml(DocumentViewModel model)
        {
            return new XElement("Institution",
                new XElement("AppVersion", Assembly.GetExecutingAssembly().GetName().Version.ToString()),
                new XElement("Data", new XElement("Address", model.Institution.Address1 + @"/" + model.Institution.Address2 + @"/" + model.Institution.Address3)),
                new XElement("Email", model.Institution.Email),
                new XElement("Website", model.Institution.Web),
                new XElement("Fax", model.Institution.Fax),
                new XElement("Phone", model.Institution.Phone),
                new XElement("Title", model.Institution.Title));
        }
    }
}
