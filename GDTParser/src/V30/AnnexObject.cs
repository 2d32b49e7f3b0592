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
    public class AnnexObject
    {
        /// <summary>
        /// Prefix for GDT-Fields; empty, as the property names already begin with "Annex"
        /// </summary>
        private static readonly string Prefix = "";

        #region Properties
        /// <summary>
        /// Feld: Archivierungskennzeichen; Relevante Anlagen sind mit
        ///dem Zeichen "!" zu kennzeichnen, solche, die nicht archiviert
        ///werden müssen, auf dringenden Wunsch des Arztes jedoch trotzdem an den
        ///Patientenakte hinzugefügt werden sollen, mit dem Zeichen "?". Bei
        ///Anlagen ohne Archivierungskennzeichen gilt das Zeichen "?" als Default-
        ///Wert.
        ///
        /// </summary>
        public string AnnexFileArchivingLabel { get; set; }
        /// <summary>
        /// Feld: Format der Anlage in Form einer mehrstelligen, alphanumerischen
        ///Zeichenfolge. Ist dieses Feld nicht übermittelt worden, so gilt der Wert
        ///"TXT" als Default-Wert. Es kann als Format angegeben werden:
        ///      SGML,
        ///      XML,
        ///      DMP,
        ///      RAW,
        ///usw.
        ///
        /// </summary>
        public string AnnexFileFormat { get; set; }
        /// <summary>
        /// Feld: Inhaltsbeschreibung einer Anlage auf dem Satztyp 6330 in Form einer
        ///mehrstelligen, alphanumerischen Zeichenfolge. Diese Inhaltsbeschreibung
        ///wird auch zur Zuordnung der Datei auf der Diskette verwendet.
        ///
        /// </summary>
        public string AnnexFileContentDescription { get; set; }
        /// <summary>
        /// Feld: Verzeichnisname und Dateiname der Anlage in Form einer mehrstelligen
        ///alphanumerischen Zeichenfolge (die Anlage ist auf der Diskette im
        ///Kopfsegment unter diesem Namen zu finden). Verzeichnisnamen und
        ///Dateinamen sind durch den Backslash (ASCII 92) voneinander zu trennen,
        ///d. h. die Trennzeichen zwischen den Verzeichnisnamen sind dieselben wie
        ///bei einem MS-DOS kompatiblen System.
        ///Im Zuge der sachgerechten Festlegung ist der Dateiname auf dem
        ///Diskettenträger zu prüfen: Er muss, bedingt durch den Datenaustausch auf
        ///Diskette, der MS-DOS-kompatiblen Namenskonvention folgen. Ist das nicht
        ///der Fall, muss dem Anwender die Namensanpassung ermöglicht werden.
        ///
        /// </summary>
        public string AnnexFilePath { get; set; }
        /// <summary>
        /// Field "Annex file content (as Base64 String)"
        /// </summary>
        public string AnnexFileContentBase64 { get; set; }
        #endregion

        /// <summary>
        /// Default Ctor.
        /// </summary>
        public AnnexObject()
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
            // A null input, an unknown object type or any type other than the two accepted annex
            // types gives false and leaves every property untouched.
            if (input == null) return false;
            if (!input.IsKnownType) return false;
            if ((input.ObjectType != GDTObjectType.Annex) && (input.ObjectType != GDTObjectType.Annex_English)) return false;
            var fields = input.ObjectData;

            // Properties are matched by name: Prefix plus the property name must equal a
            // GDTFieldCode member name, so renaming a property silently stops it being read.
            var myProps = this.GetType().GetProperties();

            // A field missing from the input leaves the property at its current value, so reusing
            // an instance can carry over values from an earlier call.
            foreach (var property in myProps.Where(e => e.PropertyType == typeof(String)))
            {
                // If the same field code occurs more than once, only the first occurrence is used.
                if (fields.FirstOrDefault(e => Enum.GetName(typeof(GDTFieldCode), e.GDTFieldCode) == Prefix + property.Name) != null)
                {
                    property.SetValue(this, fields.FirstOrDefault(e => Enum.GetName(typeof(GDTFieldCode), e.GDTFieldCode) == Prefix + property.Name).Content, null);
                }
            }

            // Content that does not parse as an integer is stored as 0, not null, so a present but
            // unreadable field cannot be told apart from a real zero.
            foreach (var property in myProps.Where(e => e.PropertyType == typeof(int?)))
            {
                if (fields.FirstOrDefault(e => Enum.GetName(typeof(GDTFieldCode), e.GDTFieldCode) == Prefix + property.Name) != null)
                {
                    property.SetValue(this, Int32.TryParse(fields.FirstOrDefault(e => Enum.GetName(typeof(GDTFieldCode), e.GDTFieldCode) == Prefix + property.Name).Content, out int result) ? result : 0, null);
                }
            }

            // Single.TryParse without a culture argument uses the current culture, while
            // ToGDTObject writes with the invariant culture.
            foreach (var property in myProps.Where(e => e.PropertyType == typeof(float?)))
            {
                if (fields.FirstOrDefault(e => Enum.GetName(typeof(GDTFieldCode), e.GDTFieldCode) == Prefix + property.Name) != null)
                {
                    property.SetValue(this, Single.TryParse(fields.FirstOrDefault(e => Enum.GetName(typeof(GDTFieldCode), e.GDTFieldCode) == Prefix + property.Name).Content, out Single result) ? result : 0, null);
                }
            }


            // A name containing "time" in any case selects the six-digit hour, minute, second
            // format; every other name selects day, month and four-digit year. Content that does
            // not fit gives null.
            foreach (var property in myProps.Where(e => e.PropertyType == typeof(DateTime?)))
            {
                if (fields.FirstOrDefault(e => Enum.GetName(typeof(GDTFieldCode), e.GDTFieldCode) == Prefix + property.Name) != null)
                {
                    DateTime dtTest;
                    DateTime? result;
                    if (property.Name.ToLower().Contains("time"))
                    {
                        // With no date part in the pattern, the parsed value takes the current
                        // date, so only its time of day carries meaning.
                        result = DateTime.TryParseExact(
                            fields.FirstOrDefault(e => Enum.GetName(typeof(GDTFieldCode), e.GDTFieldCode) == Prefix + property.Name).Content,
                            "HHmmss",
                    CultureInfo.InvariantCulture,
                    DateTimeStyles.None, out dtTest) ? dtTest : (DateTime?)null;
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
            // True means only that the object type was accepted, even if no field matched a
            // property.
            return true;
        }

        /// <summary>
        /// converts the current properties into a GDT-Object
        /// </summary>
        /// <returns></returns>
        public GDTObject ToGDTObject()
        {
            var myProps = GetType().GetProperties();
            // The object identifier field must come first; it carries the object type instead of a
            // text value.
            var fields = new List<GDTField>() { new GDTField(GDTObjectType.Annex, GDTFieldCode.ObjectIdentifier) };

            foreach (var property in myProps.Where(e => e.PropertyType == typeof(String)))
            {
                // Null and empty strings are left out, so an empty value cannot be written.
                if (!String.IsNullOrEmpty((String)property.GetValue(this, null)))
                {
                    // Enum.Parse throws if no GDTFieldCode member is named Prefix plus the
                    // property name, so each mapped property needs a matching enum member.
                    fields.Add(new GDTField((String)property.GetValue(this, null), (GDTFieldCode)Enum.Parse(typeof(GDTFieldCode), Prefix + property.Name)));
                }
            }

            foreach (var property in myProps.Where(e => e.PropertyType == typeof(int?)))
            {
                if (property.GetValue(this, null) != null)
                {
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
                    if (property.Name.ToLower().Contains("time"))
                    {
                        // For example, 14:30:05 is written as "143005"; the date part is dropped.
                        fields.Add(new GDTField(((DateTime)(property.GetValue(this, null))).ToString("HHmmss"), (GDTFieldCode)Enum.Parse(typeof(GDTFieldCode), Prefix + property.Name)));
                    }
                    else
                    {
                        fields.Add(new GDTField(((DateTime)(property.GetValue(this, null))).ToString("ddMMyyyy", CultureInfo.InvariantCulture), (GDTFieldCode)Enum.Parse(typeof(GDTFieldCode), Prefix + property.Name)));
                    }
                }
            }

            // The closing value is the field count including this closing field itself: an
            // identifier and three data fields give four entries, so "5" is written.
            fields.Add(new GDTField((fields.Count() + 1).ToString(), GDTFieldCode.ObjectIdentifierEnd));

            // The result of this call is ignored; whatever TryParse puts into o is returned.
            GDTObject.TryParse(fields, out GDTObject o);
            return o;
        }
    }
}
