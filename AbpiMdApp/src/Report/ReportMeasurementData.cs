/*
 * Measurement record used in reports, marking whether a reading came from the left or right arm.
 * It is built from a MeasurementData through EntityHelper's Copy or created empty, and Clone
 * rebuilds it the same way before copying the two flags.
 */
using System;
using System.ComponentModel;
using ProtoBuf;

namespace AbpiMdApp.Report
{
    [Serializable]
    [ProtoContract]
    public class ReportMeasurementData : MeasurementData, INotifyPropertyChanged, ICloneable
    {
        private bool isLeftArmMeasurement;
        private bool isRightArmMeasurement;

        public ReportMeasurementData(MeasurementData source)
        {
            Extensions.EntityHelper<MeasurementData, ReportMeasurementData>.Copy(source, this);
        }

        /// <summary>
        /// Gives an empty instance when there is no source to copy from.
        /// </summary>
        public ReportMeasurementData()
        {
        }

        public bool IsLeftArmMeasurement
        {
            get { return isLeftArmMeasurement; }
            set
            {
                isLeftArmMeasurement = value;
                NotifyPropertyChanged("IsLeftArmMeasurement");
            }
        }

        public bool IsRightArmMeasurement
        {
            get { return isRightArmMeasurement; }
            set
            {
                isRightArmMeasurement = value;
                NotifyPropertyChanged("IsRightArmMeasurement");
            }
        }

        /// <summary>
        /// The arm flags are set from this instance after the copy constructor runs, so the clone
        /// carries them whatever the base-type Copy covers.
        /// </summary>
        public object Clone()
        {
            return new ReportMeasurementData(this)
            {
                IsLeftArmMeasurement = IsLeftArmMeasurement,
                IsRightArmMeasurement = IsRightArmMeasurement
            };
        }
    }
}
