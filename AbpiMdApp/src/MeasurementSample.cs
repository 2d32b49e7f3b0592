/*
 * Turns one fixed-width text reading into arm, left-ankle and right-ankle pressures. The connector
 * converts each five-digit ADC count, and any negative result is clamped to zero. A copy of each
 * pressure is kept in the Raw properties. The three pressure setters raise PropertyChanged only
 * when the value actually changes. The class is marked for binary serialization, with the event
 * excluded, and for protobuf using field numbers 1 to 7.
 */
using AbpiMdApp.Connectivity;
using ProtoBuf;
using System;
using System.ComponentModel;

namespace AbpiMdApp
{
    [Serializable]
    [ProtoContract]
    public class MeasurementSample : EventArgs, INotifyPropertyChanged
    {
        private double _BrachialPressure;
        private double _LeftAnklePressure;
        private double _RightAnklePressure;

        public MeasurementSample() { }

        /// <summary>
        /// After CR and LF are removed, data must hold at least 15 digits or Substring/Convert
        /// throws; for example "001230045600789\r\n" gives 123, 456 and 789.
        /// </summary>
        public MeasurementSample(string data, AbpiMdConnector connector)
        {
            data = data.Replace("\r", "").Replace("\n", "");

            int arm_ADC = Convert.ToInt32(data.Substring(0, 5));
            int left_ank_ADC = Convert.ToInt32(data.Substring(5, 5));
            int right_ank_ADC = Convert.ToInt32(data.Substring(10, 5));

            // A zero arm count sets IsZero and returns with every pressure left at 0, so both
            // ankle readings are ignored.
            if (arm_ADC == 0)
            {
                IsZero = true;
                return;
            }

            BrachialPressure = connector.adc2p(arm_ADC, AbpiMdConnector.Channel.Arm);
            if (BrachialPressure < 0) BrachialPressure = 0;

            LeftAnklePressure = connector.adc2p(left_ank_ADC, AbpiMdConnector.Channel.LeftAnkle);
            if (LeftAnklePressure < 0) LeftAnklePressure = 0;

            RightAnklePressure = connector.adc2p(right_ank_ADC, AbpiMdConnector.Channel.RightAnkle);
            if (RightAnklePressure < 0) RightAnklePressure = 0;

            // The Raw copies take the clamped values and keep them even if the pressure properties
            // are changed later.
            RawBrachialPressure = BrachialPressure;
            RawLeftAnklePressure = LeftAnklePressure;
            RawRightAnklePressure = RightAnklePressure;
        }

        #region INotifyPropertyChanged

        /// <summary>
        /// Handlers are kept out of binary serialization so subscribers are not written with the
        /// sample.
        /// </summary>
        [field: NonSerialized] public event PropertyChangedEventHandler PropertyChanged;

        #endregion INotifyPropertyChanged

        #region Properties
        /// <summary>
        /// These protobuf numbers identify fields in stored or sent data, so renumbering breaks
        /// reading existing data.
        /// </summary>
        [ProtoMember(1)]
        public double BrachialPressure
        {
            get
            {
                return _BrachialPressure;
            }
            set
            {
                if (value != _BrachialPressure)
                {
                    _BrachialPressure = value;
                    NotifyPropertyChanged("BrachialPressure");
                }
            }
        }

        [ProtoMember(2)]
        public double LeftAnklePressure
        {
            get
            {
                return _LeftAnklePressure;
            }
            set
            {
                if (value != _LeftAnklePressure)
                {
                    _LeftAnklePressure = value;
                    NotifyPropertyChanged("LeftAnklePressure");
                }
            }
        }

        [ProtoMember(3)]
        public double RightAnklePressure
        {
            get
            {
                return _RightAnklePressure;
            }
            set
            {
                if (value != _RightAnklePressure)
                {
                    _RightAnklePressure = value;
                    NotifyPropertyChanged("RightAnklePressure");
                }
            }
        }

        [ProtoMember(4)]
        public bool IsZero { get; private set; }

        [ProtoMember(5)]
        public double RawBrachialPressure { get; set; }

        [ProtoMember(6)]
        public double RawLeftAnklePressure { get; set; }

        [ProtoMember(7)]
        public double RawRightAnklePressure { get; set; }

        #endregion Properties

        /// <summary>
        /// Does nothing when no handler is subscribed.
        /// </summary>
        private void NotifyPropertyChanged(String property)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }
    }
}
