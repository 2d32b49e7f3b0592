using System.IO;

namespace AbpiMdApp.mRECORDS
{
    public static class MeasurementConverterExtensions
    {
        /// <summary>
        /// The recording uploaded in the "file" part: the measurement's XML from
        /// MeasurementExporter, read from the start.
        /// </summary>
        public static Stream TomRECORDSMeasurement(MeasurementData data)
        {
            MemoryStream stream = new MemoryStream();
            MeasurementExporter.GetMeasurementXml(data).Save(stream);
            stream.Position = 0;
            return stream;
        }
    }
}
