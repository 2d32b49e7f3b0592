/*
 * Maps a request GDT object to and from typed properties by reflection, pairing each property with
 * the GDTFieldCode member whose name is "Request" followed by the property name. FromGDTObject
 * checks the object type, then fills string, int?, float? and DateTime? properties in that order
 * from the first matching field. ToGDTObject walks the same groups to write one field per
 * non-empty property between the request identifier and an end field that counts the fields.
 * DateTime? properties whose names contain "time" use HHmmss, all others ddMMyyyy.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace GDTParser.V30
{
    /// <summary>
    /// Renaming a public property changes the field code it maps to, so property names and
    /// GDTFieldCode member names must be kept in step.
    /// </summary>
    public class RequestObject
    {
        public DateTime? DataDayOfStorage { get; set; }
        public DateTime? DataTimeOfTreatmentElicitation { get; set; }
        public string DataRequestIdentifier { get; set; }
        public string DataDeviceAndProcessMap { get; set; }
        public string DataTestIdentifier { get; set; }
        public DateTime? DataDateOfCollection { get; set; }
        public DateTime? DataTimeOfCollection { get; set; }

        public RequestObject() { }

        /// <summary>
        /// Returns false for null input, an unknown type or a known non-request type; properties
        /// with no matching field keep their current values, and true is returned even if nothing
        /// matched.
        /// </summary>
        public bool FromGDTObject(GDTObject input)
        {
            if (input == null) { return false; }
            if (input.IsKnownType)
            {
                if (input.ObjectType != GDTObjectType.Request &&
                    input.ObjectType != GDTObjectType.Request_English) { return false; }

                List<GDTField> inputList = input.ObjectData;
                PropertyInfo[] propertyInfos = this.GetType().GetProperties();

                foreach (var property in propertyInfos.Where(e => e.PropertyType == typeof(string)))
                {
                    // For example DataRequestIdentifier is filled from a field whose code is named
                    // RequestDataRequestIdentifier.
                    if (inputList.FirstOrDefault(e => Enum.GetName(typeof(GDTFieldCode), e.GDTFieldCode) == "Request" + property.Name) != null)
                    {
                        property.SetValue(this, inputList.FirstOrDefault(e => Enum.GetName(typeof(GDTFieldCode), e.GDTFieldCode) == "Request" + property.Name).Content, null); //Set values by name
                    }
                }

                foreach (var property in propertyInfos.Where(e => e.PropertyType == typeof(int?)))
                {
                    if (inputList.FirstOrDefault(e => Enum.GetName(typeof(GDTFieldCode), e.GDTFieldCode) == "Request" + property.Name) != null)
                    {
                        // Content that is not an integer sets 0 rather than null.
                        property.SetValue(this, int.TryParse(inputList.FirstOrDefault(e => Enum.GetName(typeof(GDTFieldCode), e.GDTFieldCode) == "Request" + property.Name).Content, out var result) ? result : 0, null); //Set values by name
                    }
                }

                foreach (var property in propertyInfos.Where(e => e.PropertyType == typeof(float?)))
                {
                    if (inputList.FirstOrDefault(e => Enum.GetName(typeof(GDTFieldCode), e.GDTFieldCode) == "Request" + property.Name) != null)
                    {
                        property.SetValue(this, float.TryParse(inputList.FirstOrDefault(e => Enum.GetName(typeof(GDTFieldCode), e.GDTFieldCode) == "Request" + property.Name).Content, out var result) ? result : 0.0f, null); //Set values by name
                    }
                }

                foreach (var property in propertyInfos.Where(e => e.PropertyType == typeof(DateTime?)))
                {
                    if (inputList.FirstOrDefault(e => Enum.GetName(typeof(GDTFieldCode), e.GDTFieldCode) == "Request" + property.Name) != null)
                    {
                        // The check ignores case, so DataTimeOfCollection and
                        // DataTimeOfTreatmentElicitation take this branch, while DataDayOfStorage
                        // and DataDateOfCollection parse as dates.
                        if (property.Name.ToLower().Contains("time"))
                        {
                            // With only time parts in the format, the parsed value carries the
                            // current date; unparseable content sets the property to null.
                            var dt = DateTime.TryParseExact(inputList.FirstOrDefault(e => Enum.GetName(typeof(GDTFieldCode), e.GDTFieldCode) == "Request" + property.Name)?.Content, "HHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime result)
                                ? result
                                : (DateTime?)null;

                            property.SetValue(this, dt, null); //Set values by name
                        }
                        else
                        {
                            var dt = DateTime.TryParseExact(inputList.FirstOrDefault(e => Enum.GetName(typeof(GDTFieldCode), e.GDTFieldCode) == "Request" + property.Name)?.Content, "ddMMyyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime result)
                                ? result
                                : (DateTime?)null;

                            property.SetValue(this, dt, null); //Set values by name
                        }
                    }
                }
                return true;
            }
            return false;
        }

        public GDTObject ToGDTObject()
        {
            PropertyInfo[] propertyInfos = this.GetType().GetProperties();
            var output = new List<GDTField>() { new GDTField(GDTObjectType.Request, GDTFieldCode.ObjectIdentifier) };

            // Fields are written in type groups, and within a group in the order GetProperties
            // returns, which .NET does not guarantee.
            foreach (var property in propertyInfos.Where(e => e.PropertyType == typeof(string)))
            {
                if (!string.IsNullOrEmpty((string)property.GetValue(this, null)))
                {
                    // Enum.Parse throws if no GDTFieldCode member has the name "Request" plus the
                    // property name, so every property with a value needs such a member.
                    output.Add(new GDTField((string)property.GetValue(this, null), (GDTFieldCode)Enum.Parse(typeof(GDTFieldCode), "Request" + property.Name)));
                }
            }

            foreach (var property in propertyInfos.Where(e => e.PropertyType == typeof(int?)))
            {
                if (property.GetValue(this, null) != null)
                {
                    output.Add(new GDTField(((int)property.GetValue(this, null)).ToString(CultureInfo.InvariantCulture), (GDTFieldCode)Enum.Parse(typeof(GDTFieldCode), "Request" + property.Name)));
                }
            }
            foreach (var property in propertyInfos.Where(e => e.PropertyType == typeof(float?)))
            {
                if (property.GetValue(this, null) != null)
                {
                    output.Add(new GDTField(((float)property.GetValue(this, null)).ToString(CultureInfo.InvariantCulture), (GDTFieldCode)Enum.Parse(typeof(GDTFieldCode), "Request" + property.Name)));
                }
            }

            foreach (var property in propertyInfos.Where(e => e.PropertyType == typeof(DateTime?)))
            {
                if (property.GetValue(this, null) != null)
                {
                    if (property.Name.ToLower().Contains("time"))
                    {
                        // "143005" results from a value holding 14:30:05; the date part is
                        // dropped.
                        output.Add(new GDTField(((DateTime)property.GetValue(this, null)).ToString("HHmmss"), (GDTFieldCode)Enum.Parse(typeof(GDTFieldCode), "Request" + property.Name)));
                    }
                    else
                    {
                        output.Add(new GDTField(((DateTime)property.GetValue(this, null)).ToString("ddMMyyyy", CultureInfo.InvariantCulture), (GDTFieldCode)Enum.Parse(typeof(GDTFieldCode), "Request" + property.Name)));
                    }
                }
            }

            // As in the header object, the end field content counts every field including itself.
            output.Add(new GDTField((output.Count() + 1).ToString(), GDTFieldCode.ObjectIdentifierEnd));

            // The list starts with ObjectIdentifier and ends with ObjectIdentifierEnd, so result
            // is a request-type object.
            GDTObject.TryParse(output, out GDTObject result);

            return result;
        }
    }
}
