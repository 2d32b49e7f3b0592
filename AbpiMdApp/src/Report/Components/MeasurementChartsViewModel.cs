using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace AbpiMdApp.Report.Components
{
    /// <summary>
    /// The measurement's three pressure curves (arm, left ankle, right ankle) as polyline points
    /// on a ChartWidth x ChartHeight area, with the live plots' fixed ranges: 0 to 5000 samples
    /// across, 0 to 300 mmHg up. Later samples fall outside the area. A measurement without
    /// samples gives empty curves.
    /// </summary>
    public class MeasurementChartsViewModel
    {
        public const double ChartWidth = 220;
        public const double ChartHeight = 140;
        private readonly Guid? measurementId;

        /// <summary>
        /// hasBothMeasurements does not change the charts: they always show the given measurement.
        /// </summary>
        public MeasurementChartsViewModel(ReportMeasurementData measurement, bool hasBothMeasurements)
        {
            measurementId = measurement?.Id;
            IEnumerable<MeasurementSample> samples = measurement?.MeasurementPoints ?? Enumerable.Empty<MeasurementSample>();
            ArmChart = Curve(samples.Select(s => s.BrachialPressure));
            LeftAnkleChart = Curve(samples.Select(s => s.LeftAnklePressure));
            RightAnkleChart = Curve(samples.Select(s => s.RightAnklePressure));
        }

        public PointCollection ArmChart { get; }
        public PointCollection LeftAnkleChart { get; }
        public PointCollection RightAnkleChart { get; }

        /// <summary>
        /// True when the charts were made from the measurement with the same Id.
        /// </summary>
        public bool MeasurementsMatch(ReportMeasurementData measurement)
        {
            return measurement?.Id == measurementId;
        }

        private static PointCollection Curve(IEnumerable<double> pressures)
        {
            return new PointCollection(pressures.Select((p, i) => new Point(i * ChartWidth / 5000, ChartHeight - p * ChartHeight / 300)));
        }
    }
}
