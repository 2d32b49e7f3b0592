/*
 * Backs a registration form: it holds the entered contact, identity, role, specialization and
 * password fields and exposes validity flags computed from them. Every setter goes through
 * SetField, which, on a real change, re-raises notification for each property whose name contains
 * Valid, Visibility or Invalid, so bindings re-read the getter-only checks. Countries are the
 * regions libphonenumber supports that .NET can turn into RegionInfo, and a phone number with a
 * recognizable calling code moves SelectedCountry to match. IsPhoneNumberValid parses against the
 * selected country and may rewrite PhoneNumber into international format.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using PhoneNumbers;

namespace AbpiMdApp.mRECORDS
{
    public class RegistrationViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Shared by every instance and exposed directly by Specializations; entries compare by
        /// Value only.
        /// </summary>
        private static readonly ObservableCollection<Specialization> specializations = new ObservableCollection<Specialization>
        {
            new Specialization { Value = "SPEC_Accident_and_emergency_medicine" },
            new Specialization { Value = "SPEC_Allergology" },
            new Specialization { Value = "SPEC_Anaesthetics" },
            new Specialization { Value = "SPEC_Biological_hematology" },
            new Specialization { Value = "SPEC_Cardiology" },
            new Specialization { Value = "SPEC_Dermato__venerology" },
            new Specialization { Value = "SPEC_Dermatology" },
            new Specialization { Value = "SPEC_Endocrinology" },
            new Specialization { Value = "SPEC_General_hematology" },
            new Specialization { Value = "SPEC_General_Practice" },
            new Specialization { Value = "SPEC_General_surgery" },
            new Specialization { Value = "SPEC_Geriatrics" },
            new Specialization { Value = "SPEC_Immunology" },
            new Specialization { Value = "SPEC_Infectious_diseases" },
            new Specialization { Value = "SPEC_Internal_medicine" },
            new Specialization { Value = "SPEC_Obstetrics_and_gynecology" },
            new Specialization { Value = "SPEC_Occupational_medicine" },
            new Specialization { Value = "SPEC_Paediatric_surgery" },
            new Specialization { Value = "SPEC_Paediatrics" },
            new Specialization { Value = "SPEC_Pharmacology" },
            new Specialization { Value = "SPEC_Physical_medicine_and_rehabilitation" },
            new Specialization { Value = "SPEC_Public_health_and_Preventive_Medicine" },
            new Specialization { Value = "SPEC_Respiratory_medicine" },
            new Specialization { Value = "SPEC_Tropical_medicine" },
            new Specialization { Value = "SPEC_Vascular_surgery" },
            new Specialization { Value = "SPEC_Other" }
        };

        /// <summary>
        /// Also static and shared; since UserRole equality ignores Enum, these entries match any
        /// role with the same Value.
        /// </summary>
        private static readonly ObservableCollection<UserRole> userRoles = new ObservableCollection<UserRole>
        {
            new UserRole { Value = "Nurse", Enum = 2 },
            new UserRole { Value = "Doctor", Enum = 1 }
        };

        private string passwordConfirmation;
        private int selectedIndex;
        private RegionInfo selectedCountry;
        /// <summary>
        /// Text fields start empty rather than null so the Length checks in NameValid, SurnameValid
        /// and SmsCodeValid can read them; passwordConfirmation starts null, which PasswordsValid
        /// handles with IsNullOrEmpty.
        /// </summary>
        private string email = "";
        private string phoneNumber = "";
        private string smsCode = "";
        private string name = "";
        private string surname = "";
        private Specialization specialization = new Specialization { Value = "SPEC_General_Surgery" };
        /// <summary>
        /// Its Enum stays 0, yet it equals the Nurse entry in UserRoles because equality uses Value
        /// only.
        /// </summary>
        private UserRole userRole = new UserRole { Value = "Nurse" };
        private string password = "";
        /// <summary>
        /// Starts at the first list entry, SPEC_Accident_and_emergency_medicine.
        /// </summary>
        private Specialization selectedSpecialization = specializations.First();
        private ObservableCollection<RegionInfo> countries = new ObservableCollection<RegionInfo>();

        public RegistrationViewModel()
        {
            // Each supported region code is tried as a RegionInfo; codes .NET does not know throw
            // and are left out, so Countries can be shorter than libphonenumber's list.
            foreach (string region in PhoneNumberUtil.GetInstance().GetSupportedRegions())
            {
                try
                {
                    RegionInfo regionInfo = new RegionInfo(region);
                    countries.Add(regionInfo);
                }
                catch
                {
                    // Regions unknown to .NET are skipped.
                }
            }
            // First throws if no region was created; setting through the property also raises the
            // validity notifications.
            SelectedCountry = countries.First();
            OnPropertyChanged("Countries");
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Email
        {
            get { return email; }
            set { SetField(ref email, value, "Email"); }
        }

        public string PhoneNumber
        {
            get { return phoneNumber; }
            set
            {
                // The value is stored and notified first, then the country is taken from it; if
                // that changes SelectedCountry, a second round of notifications follows.
                SetField(ref phoneNumber, value, "PhoneNumber");
                SetCountryCodeFromNumber(value);
            }
        }

        public string SmsCode
        {
            get { return smsCode; }
            set { SetField(ref smsCode, value, "SmsCode"); }
        }

        public string Name
        {
            get { return name; }
            set { SetField(ref name, value, "Name"); }
        }

        public string Surname
        {
            get { return surname; }
            set { SetField(ref surname, value, "Surname"); }
        }

        public Specialization Specialization
        {
            get { return specialization; }
            set { SetField(ref specialization, value, "Specialization"); }
        }

        public UserRole UserRole
        {
            get { return userRole; }
            set { SetField(ref userRole, value, "UserRole"); }
        }

        public string Password
        {
            get { return password; }
            set { SetField(ref password, value, "Password"); }
        }

        public string PasswordConfirmation
        {
            get { return passwordConfirmation; }
            set { SetField(ref passwordConfirmation, value, "PasswordConfirmation"); }
        }

        public int SelectedIndex
        {
            get { return selectedIndex; }
            set { SetField(ref selectedIndex, value, "SelectedIndex"); }
        }

        public RegionInfo SelectedCountry
        {
            get { return selectedCountry; }
            set { SetField(ref selectedCountry, value, "SelectedCountry"); }
        }

        public bool IsPhoneNumberValid
        {
            get
            {
                // Strips surrounding characters that cannot be part of a number before the
                // viability check.
                string possibleNumber = PhoneNumberUtil.ExtractPossibleNumber(PhoneNumber);
                if (PhoneNumberUtil.IsViablePhoneNumber(possibleNumber))
                {
                    try
                    {
                        // The selected country is the default region, used when the text has no
                        // international prefix; a parse failure or a null SelectedCountry ends in
                        // the catch with false.
                        PhoneNumber parsed = PhoneNumberUtil.GetInstance().Parse(possibleNumber, selectedCountry.TwoLetterISORegionName);
                        // Only when the parsed calling code matches the selected country is the
                        // text replaced with the international format; SetField ignores an
                        // unchanged value, which stops the rewrite once the text is already
                        // formatted.
                        if (parsed.CountryCode == PhoneNumberUtil.GetInstance().GetCountryCodeForRegion(selectedCountry.TwoLetterISORegionName))
                        {
                            PhoneNumber = PhoneNumberUtil.GetInstance().Format(parsed, PhoneNumberFormat.INTERNATIONAL);
                        }
                        // Checks the parsed number at VALID leniency against the current
                        // PhoneNumber text, which may just have been reformatted.
                        if (PhoneNumberUtil.GetInstance().Verify(PhoneNumberUtil.Leniency.VALID, parsed, PhoneNumber, PhoneNumberUtil.GetInstance(), null))
                        {
                            return true;
                        }
                    }
                    catch
                    {
                        return false;
                    }
                }
                return false;
            }
        }

        public Specialization SelectedSpecialization
        {
            get { return selectedSpecialization; }
            set { SetField(ref selectedSpecialization, value, "SelectedSpecialization"); }
        }

        public bool EmailValid
        {
            // A new RegexUtilities is created on every read.
            get { return new Extensions.RegexUtilities().IsValidEmail(Email); }
        }

        public bool PasswordsValid
        {
            // Both entries must be non-empty and equal under ordinal, case-sensitive string
            // comparison.
            get { return !string.IsNullOrEmpty(Password) && !string.IsNullOrEmpty(PasswordConfirmation) && PasswordConfirmation == Password; }
        }

        public bool SmsCodeValid
        {
            get
            {
                int code;
                // Exactly four characters that parse as an int: 0427 passes, while 042 or 04a7
                // fail.
                return SmsCode.Length == 4 && int.TryParse(SmsCode, out code);
            }
        }

        public bool NameValid
        {
            get { return Name.Length > 0; }
        }

        public bool SurnameValid
        {
            get { return Surname.Length > 0; }
        }

        public bool IsModelValid
        {
            // The chain stops at the first failing check, so IsPhoneNumberValid, which can rewrite
            // PhoneNumber, runs only once the password, code and name checks pass.
            get { return PasswordsValid && SmsCodeValid && NameValid && SurnameValid && IsPhoneNumberValid && EmailValid; }
        }

        public ObservableCollection<Specialization> Specializations
        {
            get { return specializations; }
        }

        public ObservableCollection<UserRole> UserRoles
        {
            get { return userRoles; }
        }

        public ObservableCollection<RegionInfo> Countries
        {
            get { return countries; }
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Returns false and raises nothing when the value is equal under the type's default
        /// comparer; otherwise it stores the value, refreshes the derived flags, then notifies the
        /// property itself.
        /// </summary>
        protected bool SetField<T>(ref T field, T value, string propertyName)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }
            field = value;
            RefreshVisibilities();
            OnPropertyChanged(propertyName);
            return true;
        }

        private void RefreshVisibilities()
        {
            // Found by reflection on the runtime type; on this class that is the seven getter-only
            // checks, from IsPhoneNumberValid to IsModelValid, which have no setters to raise
            // their own notifications.
            foreach (PropertyInfo property in GetType().GetProperties().Where(p => p.Name.Contains("Visibility") || p.Name.Contains("Valid") || p.Name.Contains("Invalid")))
            {
                OnPropertyChanged(property.Name);
            }
        }

        private void SetCountryCodeFromNumber(string number)
        {
            if (PhoneNumberUtil.IsViablePhoneNumber(PhoneNumberUtil.ExtractPossibleNumber(number)))
            {
                try
                {
                    // Reads the calling code from a number with an international prefix, so +44
                    // gives 44, which GetRegionCodeForCountryCode maps to GB; a code shared by
                    // several regions maps to its main region.
                    int countryCode = PhoneNumberUtil.GetInstance().MaybeExtractCountryCode(number, PhoneMetadata.DefaultInstance, new StringBuilder(), false, new PhoneNumbers.PhoneNumber.Builder());
                    string country = PhoneNumberUtil.GetInstance().GetRegionCodeForCountryCode(countryCode);
                    // The region is applied only if it is in Countries; otherwise SelectedCountry
                    // stays as it was.
                    RegionInfo region = countries.FirstOrDefault(c => c.TwoLetterISORegionName == country);
                    if (region != null)
                    {
                        SelectedCountry = region;
                    }
                }
                catch (Exception)
                {
                    // An unparsable number leaves the selected country unchanged.
                }
            }
        }
    }
}
