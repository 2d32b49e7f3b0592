/*
 * Converts between a lab result GDTObject and this class's typed properties, using reflection to
 * pair each public property with the GDTFieldCode member named "LabResult" plus the property name.
 * FromGDTObject checks the object type, then fills properties group by group: strings, int?,
 * float? and DateTime?. ToGDTObject goes the other way. It opens the field list with an object
 * identifier, adds one field per property that has a value, and closes the list with an end
 * marker. Neither method keeps any state between calls beyond the properties themselves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Globalization;

namespace GDTParser.V30
{
    /// <summary>
    /// Converter Class for GDT-Objects
    /// </summary>
    public class LabResultObject
    {
        /// <summary>
        /// Prefix for GDT-Fields
        /// </summary>
        private static readonly string Prefix = "LabResult";

        #region Properties
        /// <summary>
        /// Field "Test identifier"
        /// </summary>
        public string TestIdentifier { get; set; }
        /// <summary>
        /// Field "Test label"
        /// </summary>
        public string TestLabel { get; set; }
        /// <summary>
        /// Field "Test OID"
        /// </summary>
        public string TestOID { get; set; }
        /// <summary>
        /// Field "Device identifier"
        /// </summary>
        public string DeviceID { get; set; }
        /// <summary>
        /// Field "Sample identifier"
        /// </summary>
        public string SampleIdentifier { get; set; }
        /// <summary>
        /// Field "Sample index"
        /// </summary>
        public string SampleIndex { get; set; }
        /// <summary>
        /// Field "Sample label"
        /// </summary>
        public string SampleLabel { get; set; }
        /// <summary>
        /// Field "Sample specification"
        /// </summary>
        public string SampleSpecification { get; set; }
        /// <summary>
        /// Field "Data stream units"
        /// </summary>
        public string DataStreamUnits { get; set; }
        /// <summary>
        /// Field "Data stream"
        /// </summary>
        public string DataStream { get; set; }
        /// <summary>
        /// Field "Test status"
        /// </summary>
        public string TestStatus { get; set; }
        /// <summary>
        /// Field "Result value"
        /// </summary>
        public string ResultValue { get; set; }
        /// <summary>
        /// Field "Unit"
        /// </summary>
        public string Unit { get; set; }
        /// <summary>
        /// Field "Time of collection"
        /// </summary>
        public System.DateTime? TimeOfCollection { get; set; }
        /// <summary>
        /// Field "Normal value text"
        /// </summary>
        public string NormalValueText { get; set; }
        /// <summary>
        /// Field "Normal value lower bound"
        /// </summary>
        public string NormalValueLowerBound { get; set; }
        /// <summary>
        /// Field "Normal value upper bound"
        /// </summary>
        public string NormalValueUpperBound { get; set; }
        /// <summary>
        /// Field "Test related notes"
        /// </summary>
        public string TestRelatedNotes { get; set; }
        /// <summary>
        /// Field "ResultsText"
        /// </summary>
        public string ResultsText { get; set; }
        #endregion

        /// <summary>
        /// Default Ctor.
        /// </summary>
        public LabResultObject()
        {

        }

        /// <summary>
        /// Tries to convert the given GDT-Object to the current converter
        /// 
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public bool FromGDTObject(GDTObject input)
        {
            // A null input, an unknown type, or any object type other than the two lab result
            // variants is rejected with false before any property is touched.
            if (input == null) return false;
            if (!input.IsKnownType) return false;
            if ((input.ObjectType != GDTObjectType.LabResults) && (input.ObjectType != GDTObjectType.LabResults_English)) return false;
            var fields = input.ObjectData;

            // GetProperties returns the public instance properties. Each one is later matched by
            // name, so TestIdentifier is read from the field whose code is named
            // "LabResultTestIdentifier".
            var myProps = this.GetType().GetProperties();

            foreach (var property in myProps.Where(e => e.PropertyType == typeof(String)))
            {
                // Enum.GetName yields null for a code with no enum member, so such fields never
                // match. If several fields share a code, only the first is used.
                if (fields.FirstOrDefault(e => Enum.GetName(typeof(GDTFieldCode), e.GDTFieldCode) == Prefix + property.Name) != null)
                {
                    property.SetValue(this, fields.FirstOrDefault(e => Enum.GetName(typeof(GDTFieldCode), e.GDTFieldCode) == Prefix + property.Name).Content, null);
                }
            }

            foreach (var property in myProps.Where(e => e.PropertyType == typeof(int?)))
            {
                if (fields.FirstOrDefault(e => Enum.GetName(typeof(GDTFieldCode), e.GDTFieldCode) == Prefix + property.Name) != null)
                {
                    // A field whose content is not a valid integer sets the property to 0, not
                    // null. The class as shown declares no int? properties, so this loop finds
                    // nothing.
                    property.SetValue(this, Int32.TryParse(fields.FirstOrDefault(e => Enum.GetName(typeof(GDTFieldCode), e.GDTFieldCode) == Prefix + property.Name).Content, out int result) ? result : 0, null);
                }
            }

            foreach (var property in myProps.Where(e => e.PropertyType == typeof(float?)))
            {
                if (fields.FirstOrDefault(e => Enum.GetName(typeof(GDTFieldCode), e.GDTFieldCode) == Prefix + property.Name) != null)
                {
                    // As with the integer loop, unparsable content becomes 0. The class as shown
                    // has no float? properties, so the loop is empty.
                    property.SetValue(this, Single.TryParse(fields.FirstOrDefault(e => Enum.GetName(typeof(GDTFieldCode), e.GDTFieldCode) == Prefix + property.Name).Content, out Single result) ? result : 0, null);
                }
            }


            foreach (var property in myProps.Where(e => e.PropertyType == typeof(DateTime?)))
            {
                if (fields.FirstOrDefault(e => Enum.GetName(typeof(GDTFieldCode), e.GDTFieldCode) == Prefix + property.Name) != null)
                {
                    DateTime dtTest;
                    DateTime? result;
                    // The property name, not the field, decides the format. TimeOfCollection
                    // contains "time", so it is parsed as HHmmss: "143005" becomes 14:30:05.
                    // Because the pattern has no date part, TryParseExact fills the date with the
                    // current date.
                    if (property.Name.ToLower().Contains("time"))
                    {
                        result = DateTime.TryParseExact(
                            fields.FirstOrDefault(e => Enum.GetName(typeof(GDTFieldCode), e.GDTFieldCode) == Prefix + property.Name).Content,
                            "HHmmss",
                    CultureInfo.InvariantCulture,
                    DateTimeStyles.None, out dtTest) ? dtTest : (DateTime?)null;
                        // Content that fails to parse sets the property to null, replacing any
                        // value it held before the call.
                        property.SetValue(this, result, null);
                    }
                    else
                    {
                        result =
                             DateTime.TryParseExact(
                             fields.FirstOrDefault(e => Enum.GetName(typeof(GDTFieldCode), e.GDTFieldCode) == Prefix + property.Name).Content,
                             "ddMMyyyy",
                     CultureInfo.InvariantCulture,
                     DateTimeStyles.None, out dtTest) ? dtTest : (DateTime?)null;
                        property.SetValue(this, result, null);
                    }

                }
            }
            // This returns true even when no field matched. Properties with no field in the input
            // keep their earlier values.
            return true;
        }

        /// <summary>
        /// converts the current properties into a GDT-Object
        /// </summary>
        /// <returns></returns>
        public GDTObject ToGDTObject()
        {
            var myProps = GetType().GetProperties();
            // The first field is the object identifier built from the LabResults type, so every
            // object written starts with it.
            var fields = new List<GDTField>() { new GDTField(GDTObjectType.LabResults, GDTFieldCode.ObjectIdentifier) };

            foreach (var property in myProps.Where(e => e.PropertyType == typeof(String)))
            {
                // Null and empty strings are skipped, so an empty property is written as an absent
                // field and reads back as unchanged.
                if (!String.IsNullOrEmpty((String)property.GetValue(this, null)))
                {
                    // Enum.Parse is case-sensitive and throws when no GDTFieldCode member is named
                    // Prefix plus the property name. Every string property added to the class
                    // therefore needs a matching enum member.
                    fields.Add(new GDTField((String)property.GetValue(this, null), (GDTFieldCode)Enum.Parse(typeof(GDTFieldCode), Prefix + property.Name)));
                }
            }

            foreach (var property in myProps.Where(e => e.PropertyType == typeof(int?)))
            {
                if (property.GetValue(this, null) != null)
                {
                    // Integers are written with the invariant culture, so the text matches what
                    // Int32.TryParse reads back.
                    fields.Add(new GDTField(((int)(property.GetValue(this, null))).ToString(CultureInfo.InvariantCulture), (GDTFieldCode)Enum.Parse(typeof(GDTFieldCode), Prefix + property.Name)));
                }
            }

            foreach (var property in myProps.Where(e => e.PropertyType == typeof(float?)))
            {
                if (property.GetValue(this, null) != null)
                {
                    fields.Add(new GDTField(((float)(property.GetValue(this, null))).ToString(CultureInfo.InvariantCulture), (GDTFieldCode)Enum.Parse(typeof(GDTFieldCode), Prefix + property.Name)));
                }
            }

            foreach (var property in myProps.Where(e => e.PropertyType == typeof(DateTime?)))
            {
                if (property.GetValue(this, null) != null)
                {
                    // The same "time" name rule as in reading applies here. For TimeOfCollection
                    // only the hour, minute and second are written, and the date part is dropped.
                    if (property.Name.ToLower().Contains("time"))
                    {
                        fields.Add(new GDTField(((DateTime)(property.GetValue(this, null))).ToString("HHmmss"), (GDTFieldCode)Enum.Parse(typeof(GDTFieldCode), Prefix + property.Name)));
                    }
                    else
                    {
                        // Other DateTime? properties are written as day, month and a four-digit
                        // year with no separators, which matches the ddMMyyyy pattern used when
                        // reading.
                        fields.Add(new GDTField(((DateTime)(property.GetValue(this, null))).ToString("ddMMyyyy", CultureInfo.InvariantCulture), (GDTFieldCode)Enum.Parse(typeof(GDTFieldCode), Prefix + property.Name)));
                    }
                }
            }

            // The end marker holds a count that includes itself. With the identifier plus three
            // set properties, Count() is 4, so the marker carries "5".
            fields.Add(new GDTField((fields.Count() + 1).ToString(), GDTFieldCode.ObjectIdentifierEnd));

            // The returned object is whatever GDTObject.TryParse places in its out parameter; its
            // bool result is not used here.
            GDTObject.TryParse(fields, out GDTObject o);
            return o;
        }
    }
}
