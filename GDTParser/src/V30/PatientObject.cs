/*
 * Maps patient data to and from a GDTObject. String properties pair by name with GDTFieldCode
 * members named "Patient" + name, while Gender, DateOfBirth and InsuranceType are handled
 * explicitly. FromGDTObject fills the object from a Patient-type GDTObject. ToGDTObject builds a
 * field list between an object identifier and an end marker, then passes it to GDTObject.TryParse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace GDTParser.V30
{
    public class PatientObject
    {
        /// <summary>
        /// Gender, DateOfBirth and InsuranceType are public fields, not properties, so the
        /// GetProperties loops skip them.
        /// </summary>
        public Gender Gender = Gender.Unknown;//ASCII	1-1

        public DateTime DateOfBirth = DateTime.MinValue;//ASCII	8

        public InsuranceType InsuranceType = InsuranceType.Member;//ASCII	1

        public String ID { get; set; } = null;

        /* Patient’s namePrefix or civil status*/
        public string NamePrefix { get; set; } = null;

        public String Name { get; set; } = null;

        public String FirstName { get; set; } = null;

        public String Title { get; set; } = null;

        public String HealthInsuranceID { get; set; } = null;

        public String FullResidence { get; set; } = null;

        public String HomeStreet { get; set; } = null;

        public String PostalCode { get; set; } = null;

        public String Hometown { get; set; } = null;

        public String ResidenceCountryCode { get; set; } = null;

        public String HealthInsuranceArea { get; set; } = null;

        public String HealthInsuranceNumber { get; set; } = null;

        public String CellphoneNumber { get; set; } = null;

        public String EmailAddress { get; set; } = null;

        public String PhoneNumber { get; set; } = null;

        public String NativeLanguage { get; set; } = null;

        public PatientObject()
        {

        }

        public bool FromGDTObject(GDTObject input)
        {
            if (input == null)
                return false;

            if (input.IsKnownType)
            {
                if (input.ObjectType != GDTObjectType.Patient)
                    return false;

                var dataFields = input.ObjectData;

                var properties = GetType().GetProperties();

                // For example, Name is read from the field whose code is named PatientName; when
                // several match, the first one wins.
                foreach (var property in properties.Where(e => e.PropertyType == typeof(String)))
                {
                    if (dataFields.FirstOrDefault(e => Enum.GetName(typeof(GDTFieldCode), e.GDTFieldCode) == "Patient" + property.Name) != null)
                    {
                        property.SetValue(this, dataFields.FirstOrDefault(e => Enum.GetName(typeof(GDTFieldCode), e.GDTFieldCode) == "Patient" + property.Name).Content, null);
                    }
                }

                // The date is read as ddMMyyyy, so "24121980" is 24 December 1980. A missing field
                // gives null content, which, like malformed text, yields DateTime.MinValue.
                DateOfBirth = DateTime.TryParseExact(dataFields.FirstOrDefault(e => e.GDTFieldCode == GDTFieldCode.PatientDateOfBirth)?.Content, "ddMMyyyy", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime dateValue) ? dateValue : DateTime.MinValue;
                // Numeric text such as "3" parses to the member with that value. Unlike the string
                // properties, a missing field here overwrites the current value with Member.
                InsuranceType = Enum.TryParse(dataFields.FirstOrDefault(e => e.GDTFieldCode == GDTFieldCode.PatientInsuranceType)?.Content, out InsuranceType insuranceType) ? insuranceType : InsuranceType.Member;
                // A missing or unparsable gender resets to Unknown.
                Gender = Enum.TryParse(dataFields.FirstOrDefault(e => e.GDTFieldCode == GDTFieldCode.PatientGender)?.Content, out Gender gender) ? gender : Gender.Unknown;
                return true;
            }
            return false;
        }

        public GDTObject ToGDTObject()
        {            
            var properties = GetType().GetProperties();

            var dataFields = new List<GDTField>() { new GDTField(GDTObjectType.Patient, GDTFieldCode.ObjectIdentifier)};
            foreach (var property in properties.Where(e => e.PropertyType == typeof(String)))
            {
                if (!String.IsNullOrEmpty((String)property.GetValue(this, null)))
                {
                    dataFields.Add(new GDTField((String)property.GetValue(this, null), (GDTFieldCode)Enum.Parse(typeof(GDTFieldCode), "Patient" + property.Name)));
                }
            }

            // These three fields are always written, even at their defaults; a DateOfBirth of
            // MinValue writes "01010001".
            dataFields.Add(new GDTField(this.DateOfBirth.ToString("ddMMyyyy", System.Globalization.CultureInfo.InvariantCulture), GDTFieldCode.PatientDateOfBirth));
            // The enum is written as its integer code, the same form Enum.TryParse reads back.
            dataFields.Add(new GDTField(((int)this.InsuranceType).ToString(), GDTFieldCode.PatientInsuranceType));
            dataFields.Add(new GDTField(((int)this.Gender).ToString(), GDTFieldCode.PatientGender));

            // The end marker holds the field count including itself, counting the identifier and
            // the three fixed fields.
            dataFields.Add(new GDTField((dataFields.Count() + 1).ToString(), GDTFieldCode.ObjectIdentifierEnd));

            // The Boolean result is not checked; the out value is returned as it stands.
            GDTObject.TryParse(dataFields, out GDTObject result);

            return result;
        }
    }
}
