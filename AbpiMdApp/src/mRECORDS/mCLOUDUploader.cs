/*
 * Sends one finished measurement to the cloud records service as a multipart form post and reports
 * success as a bool. TryUploadMeasurement sets up an HttpClient with the bearer token and client
 * headers from the login model. It then picks one of two JSON upload models depending on whether
 * the measurement is brachial-only. Each model is sent together with the converted measurement
 * stream to its own endpoint. Failures are returned through model.ErrorString or the log rather
 * than as exceptions, and a 401 response also logs the user out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Globalization;

using Newtonsoft.Json;

using AbpiMdApp.mRECORDS;
using PelraDexValidator;

namespace AbpiMdApp.mRECORDS
{
    /// <summary>
    /// Holds only static members, so callers need no instance; all per-upload state lives in the
    /// login model and the measurement passed in.
    /// </summary>
    public class mCLOUDUploader
    {
        #region Methods

        /// <summary>
        /// Wraps a stream as a form-data part named "files" with the given file name and content
        /// type; the name and file name are wrapped in literal quote characters here rather than
        /// left to the header class.
        /// </summary>
        private static StreamContent CreateFileContent(System.IO.Stream stream, string fileName, string contentType)
        {
            StreamContent fileContent = new StreamContent(stream);
            fileContent.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data")
            {
                Name = "\"files\"",
                FileName = "\"" + fileName + "\""
            };
            fileContent.Headers.ContentType = new MediaTypeHeaderValue(contentType);

            return fileContent;
        }

        /// <summary>
        /// Returns true only when the server answers with a success status; every other outcome
        /// returns false, and for HTTP errors it also leaves a message in model.ErrorString. The
        /// call blocks on each async operation through .Result.
        /// </summary>
        public static bool TryUploadMeasurement(mRECORDSLoginViewModel model, MeasurementData data)
        {
            try
            {
                HttpClient httpClient = new HttpClient();
                // The base address comes from a static property, so the relative endpoint paths
                // below resolve against the same server for every user.
                httpClient.BaseAddress = mRECORDSLoginViewModel.BaseAddress;
                // Accept is cleared before JSON is added, so JSON is the only media type the
                // request asks for.
                httpClient.DefaultRequestHeaders.Accept.Clear();
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", model.UserToken);
                httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                // The client IP is trimmed of trailing whitespace before use as a header value;
                // deviceid carries the user name passed through mValidator.Encode.
                httpClient.DefaultRequestHeaders.Add("X-Client-IP", Helpers.GetWebIPAddress().TrimEnd());
                httpClient.DefaultRequestHeaders.Add("X-Client-Name", "PelraDex_v" + Helpers.GetCurrentVersionString());
                httpClient.DefaultRequestHeaders.Add("deviceid", mValidator.Encode(model.UserName));

                // Full ankle-brachial measurements take this branch and the ABPI endpoint;
                // brachial-only ones fall through to the blood-pressure upload below.
                if (!data.IsBrachialOnly)
                {
                    // In this model the brachial pressures fill the right-arm fields while all
                    // left-arm fields and all cuff sizes stay zero; both legs come from the ankle
                    // pressures, and MeasurementType is 4. MeasurementMaxOsc is the index of the
                    // first filtered point with the highest BrachialPressure, so pressures 3, 7,
                    // 7, 2 give index 1. A null UnknownPatientId becomes Guid.Empty here.
                    mCLOUDABPIMeasurementUploadModel measurement = new mCLOUDABPIMeasurementUploadModel
                    {
                        CuffSizeArmLeft = 0,
                        CuffSizeArmRight = 0,
                        CuffSizeLegLeft = 0,
                        CuffSizeLegRight = 0,
                        DiaArmLeft = 0,
                        DiaArmRight = (short)data.EndBrachialPressure.DiastolicPressure,
                        DiaLegLeft = (short)data.EndLeftAnklePressure.DiastolicPressure,
                        DiaLegRight = (short)data.EndRightAnklePressure.DiastolicPressure,
                        ErrorArmLeft = 0,
                        ErrorArmRight = (short)data.MeasurementErrors.BrachialError,
                        ErrorLegLeft = (short)data.MeasurementErrors.LeftAnkleError,
                        ErrorLegRight = (short)data.MeasurementErrors.RightAnkleError,
                        HeartRate = (short)data.HeartRate,
                        IndexLeft = data.LeftAbpi,
                        IndexRight = data.RightAbpi,
                        MapArmLeft = 0,
                        MapArmRight = (short)data.EndBrachialPressure.MeanPressure,
                        MapLegLeft = (short)data.EndLeftAnklePressure.MeanPressure,
                        MapLegRight = (short)data.EndRightAnklePressure.MeanPressure,
                        MeasurementDate = data.MeasureStart.ToUniversalTime(),
                        MeasurementMaxOsc = (short)data.FilteredPoints.IndexOf(data.FilteredPoints.FirstOrDefault(e => e.BrachialPressure == data.FilteredPoints.Max(f => f.BrachialPressure))),
                        MeasurementRole = 0,
                        MeasurementStartSample = (short)data.DeflationStartSample,
                        MeasurementType = 4,
                        OwnerId = model.WorkingGroupViewModel.SelectedWorkingGroup.OwnerId,
                        PatientId = model.UnknownPatientId ?? Guid.Empty,
                        SysArmLeft = 0,
                        SysArmRight = (short)data.EndBrachialPressure.SystolicPressure,
                        SysLegLeft = (short)data.EndLeftAnklePressure.SystolicPressure,
                        SysLegRight = (short)data.EndRightAnklePressure.SystolicPressure
                    };

                    // The boundary is built from the current local time formatted with the
                    // invariant culture, so the user's regional settings do not change its shape.
                    MultipartFormDataContent formData = new MultipartFormDataContent("Upload----" + DateTime.Now.ToString(CultureInfo.InvariantCulture));

                    // The converted measurement stream goes in a part named "file" with the fixed
                    // file name "abpimeasurement"; the BP branch sends the same file name.
                    formData.Add(new StreamContent(MeasurementConverterExtensions.TomRECORDSMeasurement(data)), "file", "abpimeasurement");
                    // The server reads the JSON model from the part named "data"; Newtonsoft
                    // serializes the property names as written, so renaming a model property
                    // changes the payload.
                    formData.Add(new StringContent(JsonConvert.SerializeObject(measurement)), "data");

                    // Blocking on .Result wraps network failures in an AggregateException, which
                    // the catch below turns into a logged false.
                    var response = httpClient.PostAsync("api/measurements/createABPI/abi", formData).Result;

                    if (response.IsSuccessStatusCode)
                        return true;
                    
                    // A 401 is treated as an expired token: the user sees the localized message
                    // and is logged out, so the next attempt needs a fresh login instead of
                    // retrying with the same token.
                    if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        model.ErrorString = Localization.Get("mRECTokenExpired");
                        mRECORDSExtensions.Logout(model);
                        return false;
                    }

                    // For any other failing status, the raw response body becomes the error text
                    // shown through the model.
                    model.ErrorString = response.Content.ReadAsStringAsync().Result;

                    return false;
                }

                // Unlike the ABPI branch, the brachial values fill the left-arm fields here and
                // the right arm stays zero; MeasurementType is 1. ModuleSerial and ModuleSoftware
                // are not set, so Newtonsoft writes them as null under its default settings. The
                // explicit (Guid) cast throws InvalidOperationException when UnknownPatientId is
                // null, so that case ends in the catch block and returns false.
                mCLOUDBPMeasurementUploadModel bpMeasurement = new mCLOUDBPMeasurementUploadModel
                {
                    CuffSizeArmLeft = 0,
                    CuffSizeArmRight = 0,
                    DiaArmLeft = (short)data.EndBrachialPressure.DiastolicPressure,
                    DiaArmRight = 0,
                    ErrorArmLeft = (short)data.MeasurementErrors.BrachialError,
                    ErrorArmRight = 0,
                    HeartRate = (short)data.HeartRate,
                    MapArmLeft = (short)data.EndBrachialPressure.MeanPressure,
                    MapArmRight = 0,

                    MeasurementDate = data.MeasureStart.ToUniversalTime(),
                    MeasurementMaxOsc = (short)data.FilteredPoints.IndexOf(data.FilteredPoints.FirstOrDefault(e => e.BrachialPressure == data.FilteredPoints.Max(f => f.BrachialPressure))),
                    MeasurementRole = 0,
                    MeasurementStartSample = (short)data.DeflationStartSample,
                    MeasurementType = 1,
                    OwnerId = model.WorkingGroupViewModel.SelectedWorkingGroup.OwnerId,
                    PatientId = (Guid)model.UnknownPatientId,
                    SysArmLeft = (short)data.EndBrachialPressure.SystolicPressure,
                    SysArmRight = 0
                };

                MultipartFormDataContent bpFormData = new MultipartFormDataContent("Upload----" + DateTime.Now.ToString(CultureInfo.InvariantCulture));

                bpFormData.Add(new StreamContent(MeasurementConverterExtensions.TomRECORDSMeasurement(data)), "file", "abpimeasurement");
                bpFormData.Add(new StringContent(JsonConvert.SerializeObject(bpMeasurement)), "data");

                // Same form layout as the ABPI post, but sent to the bp endpoint.
                var bpResponse = httpClient.PostAsync("api/measurements/createABPI/bp", bpFormData).Result;

                if (bpResponse.IsSuccessStatusCode)
                    return true;

                if (bpResponse.StatusCode == HttpStatusCode.Unauthorized)
                {
                    model.ErrorString = Localization.Get("mRECTokenExpired");
                    mRECORDSExtensions.Logout(model);
                    return false;
                }

                model.ErrorString = bpResponse.Content.ReadAsStringAsync().Result;

                return false;
            }
            catch (Exception ex)
            {
                // Any exception thrown during setup, serialization or the blocking HTTP calls
                // lands here. In that case ErrorString is left unchanged, so a caller that shows
                // it may display a message from an earlier attempt.
                App.Log.Error("Measurement upload failed.", ex);

                return false;
            }
        }
        #endregion Methods

        #region Nested types

        /// <summary>
        /// JSON shape for the ABPI endpoint; property names map directly to JSON keys and must
        /// match what the server expects. Pressures, errors and cuff sizes are shorts, so the
        /// uploader casts every device value to short.
        /// </summary>
        public class mCLOUDABPIMeasurementUploadModel
        {
            public Guid PatientId { get; set; }
            public DateTime MeasurementDate { get; set; }
            public Guid OwnerId { get; set; }
            public int MeasurementType { get; set; }
            public short HeartRate { get; set; }
            /// <summary>
            /// The two index values are the only fractional fields and are copied as-is from
            /// LeftAbpi and RightAbpi.
            /// </summary>
            public float IndexLeft { get; set; }
            public float IndexRight { get; set; }
            public short SysLegLeft { get; set; }
            public short MapLegLeft { get; set; }
            public short DiaLegLeft { get; set; }
            public short SysLegRight { get; set; }
            public short MapLegRight { get; set; }
            public short DiaLegRight { get; set; }
            public short ErrorLegLeft { get; set; }
            public short ErrorLegRight { get; set; }
            public short CuffSizeLegLeft { get; set; }
            public short CuffSizeLegRight { get; set; }
            public short SysArmLeft { get; set; }
            public short MapArmLeft { get; set; }
            public short DiaArmLeft { get; set; }
            public short SysArmRight { get; set; }
            public short MapArmRight { get; set; }
            public short DiaArmRight { get; set; }
            public short ErrorArmLeft { get; set; }
            public short ErrorArmRight { get; set; }
            public short CuffSizeArmLeft { get; set; }
            public short CuffSizeArmRight { get; set; }
            public short MeasurementRole { get; set; }
            public short MeasurementStartSample { get; set; }
            public short MeasurementMaxOsc { get; set; }
        }

        /// <summary>
        /// JSON shape for the arm-only blood-pressure endpoint; it has no leg or index fields, but
        /// it adds ModuleSerial and ModuleSoftware strings.
        /// </summary>
        public class mCLOUDBPMeasurementUploadModel
        {
            public Guid PatientId { get; set; }
            public DateTime MeasurementDate { get; set; }
            public Guid OwnerId { get; set; }
            public string ModuleSerial { get; set; }
            public string ModuleSoftware { get; set; }
            public int MeasurementType { get; set; }
            public short HeartRate { get; set; }
            public short SysArmLeft { get; set; }
            public short MapArmLeft { get; set; }
            public short DiaArmLeft { get; set; }
            public short SysArmRight { get; set; }
            public short MapArmRight { get; set; }
            public short DiaArmRight { get; set; }
            public short ErrorArmLeft { get; set; }
            public short ErrorArmRight { get; set; }
            public short CuffSizeArmLeft { get; set; }
            public short CuffSizeArmRight { get; set; }
            public short MeasurementRole { get; set; }
            public short MeasurementStartSample { get; set; }
            public short MeasurementMaxOsc { get; set; }
        }

        /// <summary>
        /// Series-level payload that carries average values and timing settings, with the
        /// individual readings held in the Childs list.
        /// </summary>
        public class mCLOUDABPMeasurementUploadModel
        {
            public Guid PatientId { get; set; }
            public DateTime MeasurementDate { get; set; }
            public Guid OwnerId { get; set; }
            public string ModuleSerial { get; set; }
            public string ModuleSoftware { get; set; }
            public int MeasurementType { get; set; }
            public short MeasurementRole { get; set; }
            public short ReadingsInterval { get; set; }
            public bool DiscardFirstReading { get; set; }
            public long MeasurementTime { get; set; }
            public short DelayFirstStart { get; set; }
            public short AvgSys { get; set; }
            public short AvgDia { get; set; }
            public short AvgMap { get; set; }
            public short AvgHeartRate { get; set; }
            public List<mCLOUDABPChildMeasurementUploadModel> Childs { get; set; }
        }

        /// <summary>
        /// One reading inside a series payload; Sequence gives its position, and its
        /// MeasurementType is a short, whereas the other models use an int.
        /// </summary>
        public class mCLOUDABPChildMeasurementUploadModel
        {
            public Guid PatientId { get; set; }
            public DateTime MeasurementDate { get; set; }
            public Guid OwnerId { get; set; }
            public short Sequence { get; set; }
            public string ModuleSerial { get; set; }
            public string ModuleSoftware { get; set; }
            public short MeasurementType { get; set; }
            public short MeasurementRole { get; set; }
            public short HeartRate { get; set; }
            public short SysArmLeft { get; set; }
            public short MapArmLeft { get; set; }
            public short DiaArmLeft { get; set; }
            public short SysArmRight { get; set; }
            public short MapArmRight { get; set; }
            public short DiaArmRight { get; set; }
            public short ErrorArmLeft { get; set; }
            public short ErrorArmRight { get; set; }
            public short CuffSizeArmLeft { get; set; }
            public short CuffSizeArmRight { get; set; }
            public short MeasurementStartSample { get; set; }
            public short MeasurementMaxOsc { get; set; }
        }

        #endregion Nested types
    }
}
