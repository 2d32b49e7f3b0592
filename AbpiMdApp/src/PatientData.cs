using System;
using System.ComponentModel;
using ProtoBuf;

namespace AbpiMdApp
{
    /// <summary>
    /// The patient of a measurement. Tag numbers identify stored fields; keep them fixed. Every
    /// setter raises its change, also when the value is the same, so a self-assignment refreshes
    /// what depends on it.
    /// </summary>
    [ProtoContract]
    public class PatientData : PropertyChangedTemplate, INotifyPropertyChanged
    {
        private string firstName;
        private string lastName;
        private string address1;
        private string address2;
        private string address3;
        private string idNumber;
        private DateTime? dateOfBirth;
        private GenderType gender;
        private double? height;

        [ProtoMember(1)]
        public string FirstName
        {
            get { return firstName; }
            set { firstName = value; NotifyPropertyChanged("FirstName"); }
        }

        [ProtoMember(2)]
        public string LastName
        {
            get { return lastName; }
            set { lastName = value; NotifyPropertyChanged("LastName"); }
        }

        [ProtoMember(3)]
        public string Address1
        {
            get { return address1; }
            set { address1 = value; NotifyPropertyChanged("Address1"); }
        }

        [ProtoMember(4)]
        public string Address2
        {
            get { return address2; }
            set { address2 = value; NotifyPropertyChanged("Address2"); }
        }

        [ProtoMember(5)]
        public string Address3
        {
            get { return address3; }
            set { address3 = value; NotifyPropertyChanged("Address3"); }
        }

        [ProtoMember(6)]
        public string IdNumber
        {
            get { return idNumber; }
            set { idNumber = value; NotifyPropertyChanged("IdNumber"); }
        }

        [ProtoMember(7)]
        public DateTime? DateOfBirth
        {
            get { return dateOfBirth; }
            set { dateOfBirth = value; NotifyPropertyChanged("DateOfBirth"); }
        }

        [ProtoMember(8)]
        public GenderType Gender
        {
            get { return gender; }
            set { gender = value; NotifyPropertyChanged("Gender"); }
        }

        [ProtoMember(9)]
        public double? Height
        {
            get { return height; }
            set { height = value; NotifyPropertyChanged("Height"); }
        }

        /// <summary>
        /// The document the patient is shown in; not stored.
        /// </summary>
        public DocumentViewModel Parent { get; set; }
    }

    /// <summary>
    /// The patient's gender: Value 1 is male (as in GDT), Description its display text.
    /// </summary>
    [ProtoContract]
    public class GenderType
    {
        [ProtoMember(1)]
        public int Value { get; set; }

        [ProtoMember(2)]
        public string Description { get; set; }
    }
}
