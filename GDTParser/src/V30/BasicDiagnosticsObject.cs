/*
 * Maps basic diagnostics data to and from a GDTObject by naming convention: each string, int? or
 * float? property X pairs with the GDTFieldCode member named "Patient" + X. FromGDTObject copies
 * matching fields into those properties. ToGDTObject builds a field list that opens with an object
 * identifier, holds one field per set property and closes with an end marker, then hands that list
 * to GDTObject.TryParse.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GDTParser.V30
{
    public class BasicDiagnosticsObject
    {
        public float? Height { get; set; } = null;

        public float? Weight { get; set; } = null;

        public string RiskFactors { get; set; } = null;

        public string Allergies { get; set; } = null;

        public string Accidents { get; set; } = null;

        public string Surgeries { get; set; } = null;

        public string Anamnesis { get; set; } = null;

        public int? NumberOfDeliveries { get; set; } = null;

        public int? NumberOfChildren { get; set; } = null;

        public int? NumberOfPregnancies { get; set; } = null;

        public string PermanentTherapy { get; set; } = null;

        public string FollowUpAppointment { get; set; } = null;

        public string EmergencyLabel { get; set; } = null;

        public BasicDiagnosticsObject()
        {

        }

        public bool FromGDTObject(GDTObject input)
        {
            if (input == null)
                return false;

            // An input whose type is not known returns false without changing any property.
            if (input.IsKnownType)
            {
                // Either of the two basic diagnostics object types is accepted.
                if (input.ObjectType != GDTObjectType.BasicDiagnostics
                    && input.ObjectType != GDTObjectType.BasicDiagnostics_English)
                    return false;

                var dataFields = input.ObjectData;

                // Reflection finds every public property, and the three loops below handle only
                // string, int? and float?, so a property of any other type is ignored.
                var properties = GetType().GetProperties();

                foreach (var property in properties.Where(e => e.PropertyType == typeof(String)))
                {
                    // For example, Height looks for a field whose code is named PatientHeight.
                    // When several fields match, the first one wins, and a property with no
                    // matching field keeps its current value.
                    if (dataFields.FirstOrDefault(e => Enum.GetName(typeof(GDTFieldCode), e.GDTFieldCode) == "Patient" + property.Name) != null)
                    {
                        property.SetValue(this, dataFields.FirstOrDefault(e => Enum.GetName(typeof(GDTFieldCode), e.GDTFieldCode) == "Patient" + property.Name).Content, null);
                    }
                }

                foreach (var property in properties.Where(e => e.PropertyType == typeof(int?)))
                {
                    if (dataFields.FirstOrDefault(e => Enum.GetName(typeof(GDTFieldCode), e.GDTFieldCode) == "Patient" + property.Name) != null)
                    {
                        // Content that does not parse as an integer becomes 0, not null.
                        property.SetValue(this, Int32.TryParse(dataFields.FirstOrDefault(e => Enum.GetName(typeof(GDTFieldCode), e.GDTFieldCode) == "Patient" + property.Name).Content, out var result) ? result : 0, null);
                    }
                }

                foreach (var property in properties.Where(e => e.PropertyType == typeof(float?)))
                {
                    if (dataFields.FirstOrDefault(e => Enum.GetName(typeof(GDTFieldCode), e.GDTFieldCode) == "Patient" + property.Name) != null)
                    {
                        // Invariant culture makes "1.75" read as 1.75 on every machine locale;
                        // content that fails to parse becomes 0.
                        property.SetValue(this, float.TryParse(dataFields.FirstOrDefault(e => Enum.GetName(typeof(GDTFieldCode), e.GDTFieldCode) == "Patient" + property.Name).Content, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var result) ? result : 0, null);
                    }
                }
                
                return true;
            }
            return false;
        }

        public GDTObject ToGDTObject()
        {
            var properties = GetType().GetProperties();

            var dataFields = new List<GDTField>() { new GDTField(GDTObjectType.BasicDiagnostics, GDTFieldCode.ObjectIdentifier) };
            foreach (var property in properties.Where(e => e.PropertyType == typeof(String)))
            {
                // Null or empty strings produce no field at all.
                if (!String.IsNullOrEmpty((String)property.GetValue(this, null)))
                {
                    // Enum.Parse throws if GDTFieldCode has no "Patient" + name member, so any new
                    // string, int? or float? property needs a matching code.
                    dataFields.Add(new GDTField((String)property.GetValue(this, null), (GDTFieldCode)Enum.Parse(typeof(GDTFieldCode), "Patient" + property.Name)));
                }
            }

            foreach (var property in properties.Where(e => e.PropertyType == typeof(int?)))
            {
                if (property.GetValue(this, null) != null)
                {
                    dataFields.Add(new GDTField(((int)property.GetValue(this, null)).ToString(System.Globalization.CultureInfo.InvariantCulture), (GDTFieldCode)Enum.Parse(typeof(GDTFieldCode), "Patient" + property.Name)));
                }
            }

            foreach (var property in properties.Where(e => e.PropertyType == typeof(float?)))
            {
                if (property.GetValue(this, null) != null)
                {
                    dataFields.Add(new GDTField(((float)property.GetValue(this, null)).ToString(System.Globalization.CultureInfo.InvariantCulture), (GDTFieldCode)Enum.Parse(typeof(GDTFieldCode), "Patient" + property.Name)));
                }
            }

            // The end marker holds the field count including itself: an identifier plus three data
            // fields is four entries, so the marker holds "5".
            dataFields.Add(new GDTField((dataFields.Count() + 1).ToString(), GDTFieldCode.ObjectIdentifierEnd));

            // The Boolean result is not checked; the caller receives whatever TryParse leaves in
            // its out parameter.
            GDTObject.TryParse(dataFields, out GDTObject result);

            return result;
        }
    }
}
