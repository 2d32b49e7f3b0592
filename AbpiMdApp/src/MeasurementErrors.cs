/*
 * Lists measurement error kinds as distinct powers of two, so several can be combined into one
 * value with bitwise OR.
 */
namespace AbpiMdApp
{
    public enum MeasurementErrors
    {
        /// <summary>
        /// Zero has no bits set, so it means no error.
        /// </summary>
        None = 0,
        NoOscillations = 1,
        AnomalyDetected = 2,
        Underinflated = 4,
        HeartRateError = 8,
        AbpiIndexError = 16,
        InflationError = 32,
        DeflationTooFast = 64,
        SystolicPressureError = 128,
        DiastolicPressureError = 256,
        MeanPressureError = 512,
        SpikeDetected = 1024, 
        MeasurementTerminated = 2048
    }
}

namespace AbpiMdApp.Enums
{
}
