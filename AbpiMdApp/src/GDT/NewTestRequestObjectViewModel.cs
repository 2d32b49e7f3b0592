/*
 * Wraps a GDT new-test request and exposes its patient fields as bindable properties that read
 * from InputRequest and write through to it. InputRequest must be assigned before any of these
 * properties is used. Each mirrored setter compares the incoming value with a fresh default local,
 * not with the stored value. As a result, a non-default value always raises PropertyChanged and is
 * written, while a default value is written as its fallback without any notification. The sender,
 * version, software, device and test-id properties are plain values kept only in this object.
 * IsAvailable lets callers ask by name whether a field currently holds a usable value.
 */
using GDTParser.V21.Enums;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace AbpiMdApp.GDT
{
    public class NewTestRequestObjectViewModel : INotifyPropertyChanged
    {
        public GDTParser.V21.NewTestRequestObject InputRequest { get; set; }


        public string GDTReceiver
        {
            get => InputRequest.GDTReceiver;
            set
            {
                // Setting "X" raises GDTReceiver and stores "X", even if "X" was already stored.
                // Setting null stores "" silently, and the getter then returns "".
                string receiver = null;
                InputRequest.GDTReceiver = SetField(ref receiver, value, nameof(GDTReceiver)) ? receiver : "";
            }
        }

        /// <summary>
        /// These auto-properties are not copied into InputRequest and raise no notifications.
        /// </summary>
        public string GDTSender { get; set; }
        public string GDTVersion { get; set; }

        public SetType SetTypeUsed { get; set; }
        public string SoftwareEntityResponsible { get; set; }
        public string SoftwareName { get; set; }

        public string SoftwareReleaseState { get; set; }

        public string PatientNumberOrLabel
        {
            get => InputRequest.PatientNumberOrLabel;
            set
            {
                string patientNumber = null;
                InputRequest.PatientNumberOrLabel = SetField(ref patientNumber, value, nameof(PatientNumberOrLabel)) ? patientNumber : "";
            }
        }
        public string PatientPrefix
        {
            get => InputRequest.PatientPrefix;
            set
            {
                string prefix = null;
                InputRequest.PatientPrefix = SetField(ref prefix, value, nameof(PatientPrefix)) ? prefix : "";
            }
        }
        public string PatientName
        {
            get => InputRequest.PatientName;
            set
            {
                string patientName = null;
                InputRequest.PatientName = SetField(ref patientName, value, nameof(PatientName)) ? patientName : "";
            }
        }

        public string PatientFirstName
        {
            get => InputRequest.PatientFirstName;
            set
            {
                string patientFirstName = null;
                InputRequest.PatientFirstName = SetField(ref patientFirstName, value, nameof(PatientFirstName)) ? patientFirstName : "";
            }
        }

        public DateTime? PatientDateOfBirth
        {
            get => InputRequest.PatientDateOfBirth;
            set
            {
                // A null date is stored as null without a notification, and any actual date
                // notifies and is written.
                DateTime? patientBirthday = null;
                InputRequest.PatientDateOfBirth = SetField(ref patientBirthday, value, nameof(PatientDateOfBirth)) ? patientBirthday : null;
            }
        }

        public string PatientTitle
        {
            get => InputRequest.PatientTitle;
            set
            {
                string patientTitle = null;
                InputRequest.PatientTitle = SetField(ref patientTitle, value, nameof(PatientTitle)) ? patientTitle : "";
            }
        }

        public string PatientSocialSecurityNumber
        {
            get => InputRequest.PatientSocialSecurityNumber;
            set
            {
                string patientSecurityNumber = null;
                InputRequest.PatientSocialSecurityNumber = SetField(ref patientSecurityNumber, value, nameof(PatientSocialSecurityNumber)) ? patientSecurityNumber : "";
            }
        }

        public string PatientResidence
        {
            get => InputRequest.PatientResidence;
            set
            {
                string patientResidence = null;
                InputRequest.PatientResidence = SetField(ref patientResidence, value, nameof(PatientResidence)) ? patientResidence : "";
            }
        }

        public string PatientStreet
        {
            get => InputRequest.PatientStreet;
            set
            {
                string patientStreet = null;
                InputRequest.PatientStreet = SetField(ref patientStreet, value, nameof(PatientStreet)) ? patientStreet : "";
            }
        }
        public string PatientInsuranceStatus
        {
            // Unknown is reported as null so that IsAvailable returns false for it.
            get => InputRequest.PatientInsuranceStatus != InsuranceType.Unknown ? InputRequest.PatientInsuranceStatus.ToString() : null;
            set
            {
                InsuranceType patientInsuranceStatus = InsuranceType.Member;
                // Enum.Parse is case-sensitive and throws for null or for a name that is not an
                // InsuranceType. "Member" equals the local default, so it is stored without a
                // notification, while any other name notifies.
                InputRequest.PatientInsuranceStatus = SetField(ref patientInsuranceStatus, (InsuranceType)Enum.Parse(typeof(InsuranceType), value), nameof(PatientInsuranceStatus)) ? patientInsuranceStatus : InsuranceType.Member;
            }
        }
        public string PatientSex
        {
            // This always yields a name, never null, so IsAvailable is true even for Unknown.
            get => InputRequest.PatientSex.ToString();
            set
            {
                // Setting "Unknown" stores Unknown without a notification.
                Gender patientGender = Gender.Unknown;
                // Enum.Parse throws for null or for a name that Gender does not define.
                InputRequest.PatientSex = SetField(ref patientGender, (Gender)Enum.Parse(typeof(Gender), value), nameof(PatientSex)) ? patientGender : Gender.Unknown;
            }
        }
        public float? PatientHeightIncm
        {
            get => InputRequest.PatientHeightIncm;
            set
            {
                // A null height is stored as null without a notification. The weight setter below
                // works the same way.
                float? patientHeightCm = null;
                InputRequest.PatientHeightIncm = SetField(ref patientHeightCm, value, nameof(PatientHeightIncm)) ? patientHeightCm : null;
            }
        }
        public float? PatientWeightInKg
        {
            get => InputRequest.PatientWeightInKg;
            set
            {
                float? patientWeightKg = null;
                InputRequest.PatientWeightInKg = SetField(ref patientWeightKg, value, nameof(PatientWeightInKg)) ? patientWeightKg : null;
            }
        }
        public string PatientFirstLanguage
        {
            get => InputRequest.PatientFirstLanguage;
            set
            {
                string patientFirstLanguage = null;
                InputRequest.PatientFirstLanguage = SetField(ref patientFirstLanguage, value, nameof(PatientFirstLanguage)) ? patientFirstLanguage : "";
            }
        }
        /// <summary>
        /// Plain values with no notification and no link to InputRequest, like the sender and
        /// software properties above.
        /// </summary>
        public string DeviceAndMethodSpecificField { get; set; }
        //Additional elements
        public string TestId { get; set; }

        /// <summary>
        /// Returns false for an unknown name. For example, IsAvailable("PatientName") is false
        /// while the request's name is null or empty.
        /// </summary>
        public bool IsAvailable(string PropertyName)
        {
            // Matches the exact, case-sensitive name among the type's public properties, including
            // InputRequest itself.
            var property = GetType().GetProperties().FirstOrDefault(e => e.Name == PropertyName);
            if (property == null) return false;
            if (property.PropertyType == typeof(string))
            {
                // Null and empty strings are unavailable, but a whitespace-only string counts as
                // available.
                if (String.IsNullOrEmpty((string)property.GetValue(this, null))) return false;
            }
            else
            {
                // A nullable without a value boxes to null and is unavailable. A non-nullable
                // value type is never null, so it always counts as available.
                if (property.GetValue(this, null) == null) return false;
            }
            return true;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Same contract as the settings model's SetField. The setters above pass a fresh local, so
        /// the check compares against that default and not against the stored value.
        /// </summary>
        protected bool SetField<T>(ref T field, T value, string propertyName)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }



    }
}
