/*
 * Holds an institution's contact details and print options, serialized with protobuf-net and bound
 * through PropertyChanged. Each setter stores the value and raises PropertyChanged with its
 * property name. The Web, Email, Phone and Fax setters also announce the matching Has* name,
 * because those flags are computed from the same fields. The ProtoMember numbers fix the stored
 * layout, so saved data loads back into the same properties.
 */
using System;
using System.ComponentModel;

using ProtoBuf;

namespace AbpiMdApp
{
    [Serializable]
    [ProtoContract]
    public class InstitutionData : INotifyPropertyChanged
    {
        /// <summary>
        /// Fields start as empty strings rather than null, which matches what a blank form shows.
        /// </summary>
        private string title = string.Empty;
        /// <summary>
        /// The number identifies this member in saved data; changing or reusing it sends previously
        /// saved values into a different property.
        /// </summary>
        [ProtoMember(1)]
        public string Title
        {
            get { return title; }
            set
            {
                // The != check on strings compares content, so assigning an equal string raises no
                // event. Assigning null over the empty default still counts as a change.
                if (value != title)
                {
                    title = value;
                    NotifyPropertyChanged("Title");
                }
            }
        }

        private string address1 = string.Empty;
        [ProtoMember(2)]
        public string Address1
        {
            get { return address1; }
            set
            {
                if (value != address1)
                {
                    address1 = value;
                    NotifyPropertyChanged("Address1");
                }
            }
        }

        private string address2 = string.Empty;
        [ProtoMember(3)]
        public string Address2
        {
            get { return address2; }
            set
            {
                if (value != address2)
                {
                    address2 = value;
                    NotifyPropertyChanged("Address2");
                }
            }
        }

        private string address3 = string.Empty;
        [ProtoMember(4)]
        public string Address3
        {
            get { return address3; }
            set
            {
                if (value != address3)
                {
                    address3 = value;
                    NotifyPropertyChanged("Address3");
                }
            }
        }

        private string web = string.Empty;
        [ProtoMember(5)]
        public string Web
        {
            get { return web; }
            set
            {
                if (value != web)
                {
                    web = value;
                    NotifyPropertyChanged("Web");
                    // HasWeb has no setter of its own and reads web directly, so its change is
                    // announced here; without this, bindings to HasWeb would keep a stale value.
                    NotifyPropertyChanged("HasWeb");
                }
            }
        }

        private string email = string.Empty;
        [ProtoMember(6)]
        public string Email
        {
            get { return email; }
            set
            {
                if (value != email)
                {
                    email = value;
                    NotifyPropertyChanged("Email");
                    NotifyPropertyChanged("HasEmail");
                }
            }
        }

        private string phone = string.Empty;
        [ProtoMember(7)]
        public string Phone
        {
            get { return phone; }
            set
            {
                if (value != phone)
                {
                    phone = value;
                    NotifyPropertyChanged("Phone");
                    NotifyPropertyChanged("HasPhone");
                }
            }
        }

        private string fax = string.Empty;
        [ProtoMember(8)]
        public string Fax
        {
            get { return fax; }
            set
            {
                if (value != fax)
                {
                    fax = value;
                    NotifyPropertyChanged("Fax");
                    NotifyPropertyChanged("HasFax");
                }
            }
        }

        private string logo = string.Empty;
        [ProtoMember(9)]
        public string Logo
        {
            // When logo is blank, the getter writes a fallback resource path into the field and
            // returns it. A read therefore changes state without raising PropertyChanged, and
            // serialization, which reads through the getter, stores the fallback rather than a
            // blank.
            get { return string.IsNullOrWhiteSpace(logo) ? logo = "pack://application:,,,/PelraDex;component/App_GlobalResources/Images/logo.png" : logo; }
            set
            {
                // Unlike the contact setters, this setter and the ones below raise PropertyChanged
                // even when the value is unchanged.
                logo = value;
                NotifyPropertyChanged("Logo");
            }
        }

        private bool printDetails = true;
        // Its default is true, so protobuf-net writes false and a reload keeps it.
        [ProtoMember(10), DefaultValue(true)]
        public bool PrintDetails
        {
            get { return printDetails; }
            set
            {
                printDetails = value;
                NotifyPropertyChanged("PrintDetails");
            }
        }

        private string _GDTPath = "";
        [ProtoMember(11)]
        public string GDTPath
        {
            get { return _GDTPath; }
            set { _GDTPath = value; NotifyPropertyChanged("GDTPath"); }
        }

        // Backwards compatible additions below
        private bool printReferenceScale = true;
        /// <summary>
        /// Optional so that data saved before this member existed still loads. In that case the
        /// field keeps its initializer, true, which is also its default, so false is written.
        /// </summary>
        [ProtoMember(12, IsRequired = false), DefaultValue(true)]
        public bool PrintReferenceScale
        {
            get { return printReferenceScale; }
            set
            {
                printReferenceScale = value;
                NotifyPropertyChanged("PrintReferenceScale"); 
            }
        }

        /// <summary>
        /// Whitespace-only values count as absent; for example, Phone set to three spaces gives
        /// HasPhone false.
        /// </summary>
        public bool HasWeb => !string.IsNullOrWhiteSpace(web);
        public bool HasEmail => !string.IsNullOrWhiteSpace(email);
        public bool HasPhone => !string.IsNullOrWhiteSpace(phone);
        public bool HasFax => !string.IsNullOrWhiteSpace(fax);

        /// <summary>
        /// NonSerialized on the compiler-generated backing field keeps subscribers out of
        /// [Serializable] formatter output.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        public void NotifyPropertyChanged(string propertyName)
        {
            // The ?. operator reads the delegate once, so a null check and a call cannot see
            // different handler lists. With no subscribers, nothing is invoked.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
