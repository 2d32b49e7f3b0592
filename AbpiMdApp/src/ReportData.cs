/*
 * A serializable report record holding an Id and an optional measurement time, with each setter
 * raising PropertyChanged so bound views refresh.
 */
using System;
using System.ComponentModel;
using TALBEZA;
using GDTParser.V21;
using ProtoBuf;

namespace AbpiMdApp
{
    [ProtoContract]
    [Serializable]
    public class ReportData : INotifyPropertyChanged
    {
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        [ProtoMember(1, IsRequired = false)]
        public Guid Id
        {
            get => id;
            set
            {
                id = value;
                NotifyPropertyChanged(nameof(Id));
            }
        }

        /// <summary>
        /// Each new instance gets a fresh Guid, which a deserialized record can replace through
        /// member 1.
        /// </summary>
        private Guid id = Guid.NewGuid();

        [ProtoMember(5, IsRequired = false)]
        public DateTime? TimeOfMeasurement
        {
            get => timeOfMeasurement;
            set
            {
                timeOfMeasurement = value;
                NotifyPropertyChanged(nameof(TimeOfMeasurement));
            }
        }

        /// <summary>
        /// Null until a time is assigned; it is serialized as protobuf member 5.
        /// </summary>
        private DateTime? timeOfMeasurement;





        #region ImplementationInterface

        public void NotifyPropertyChanged(string property)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }

        #endregion
    }
}
