using System;

namespace AbpiMdApp.Report.Components
{
    /// <summary>
    /// Where the measurement's left and right ABPI fall on the printed reference scale.
    /// </summary>
    public class ReferenceScaleViewModel
    {
        public ReferenceScaleViewModel(ReportMeasurementData measurement)
        {
            LeftScale = Scale(measurement?.LeftAbpi ?? 0);
            RightScale = Scale(measurement?.RightAbpi ?? 0);
        }

        public string LeftScale { get; }
        public string RightScale { get; }

        /// <summary>
        /// Rounded to two decimals like AbpiToColorConverter: above 1.40 incompressible, 1.00 to
        /// 1.40 normal, 0.91 to 0.99 borderline, 0.41 to 0.90 mild to moderate, 0.40 and below
        /// severe. 0 (no ABPI) has no place on the scale and gives null.
        /// </summary>
        private static string Scale(float abpi)
        {
            double value = Math.Round(abpi, 2);
            if (value <= 0)
                return null;
            if (value > 1.4)
                return Localization.Reports.Get("ScaleIncompressible");
            if (value >= 1.0)
                return Localization.Reports.Get("ScaleNormal");
            if (value > 0.9)
                return Localization.Reports.Get("ScaleBorderline");
            if (value > 0.4)
                return Localization.Reports.Get("ScaleMildToModerate");
            return Localization.Get("ScaleSevere");
        }
    }
}
