/*
 * Maps typed message objects to and from GDT text by reflection. Each public property is paired
 * with the GDTFieldEnum member of the same name, or, for List<string> properties, with the name
 * minus its List suffix; GDTField carries one code and its content per line. TryParse splits the
 * text on CRLF and requires the first parsed field to be a sentence id equal to SentenceName. It
 * then fills string, int?, float?, DateTime?, enum and list properties from the parsed fields.
 * ToMessage works the other way: it rebuilds Fields from the properties, inserts a computed length
 * field second and joins each field's text, while the derived classes only preset values and
 * declare properties.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using ProtoBuf;

namespace GDTParser.V21
{
    /// <summary>
    /// Base class for all GDT message objects.
    /// </summary>
    [ProtoContract]
    [ProtoInclude(1, typeof(NewTestRequestObject))]
    public abstract class GDTMessage
    {
        /// <summary>
        /// Holds the content the first field must carry for TryParse to accept a message, and is
        /// written as the first field by ToMessage. Derived constructors set it after Init has run
        /// in the base constructor.
        /// </summary>
        [ProtoMember(2)]
        public string SentenceName { get; set; }

        /// <summary>
        /// Holds the last parsed or built field list. Init replaces this initializer's list,
        /// because List&lt;GDTField&gt; matches its IEnumerable&lt;&gt; test, and TryParse and
        /// ToMessage each replace or clear it.
        /// </summary>
        [ProtoMember(3)] public List<GDTField> Fields { get; set; } = new List<GDTField>();
        
        /// <summary>
        /// Sums the text length of the current Fields. Being private, GetProperties does not return
        /// it, but ToMessage uses its name to exclude a public property called SentenceLength.
        /// </summary>
        private int SentenceLength => Fields.Sum(e => e.ToString().Length);

        /// <summary>
        /// Initialization method.
        /// </summary>
        public GDTMessage() => Init();

        /// <summary>
        /// Method for initializing unset collections of message object.
        /// </summary>
        public virtual void Init()
        {
            // GetType() already returns the derived type inside the base constructor, so derived
            // list properties are included. Every public property whose type implements
            // IEnumerable<>, other than string, gets a new empty List<T> built from that type's
            // generic arguments. This covers Fields and each List<string>, and any value already
            // held is replaced; derived constructor bodies run afterwards, so the values they set
            // survive.
            var collections = GetType().GetProperties().Where(e =>
                e.PropertyType.GetInterface(typeof(IEnumerable<>).FullName) != null && e.PropertyType != typeof(string));
            var listType = typeof(List<>);

            foreach (var property in collections)
                property.SetValue(this, Activator.CreateInstance(listType.MakeGenericType(property.PropertyType.GetGenericArguments())), null);
        }

        /// <summary>
        /// Method for parsing (deserializing) GDT message into passed GDTMessage object.
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public virtual bool TryParse(string input)
        {
            // Each return false below comes before any property is assigned, so a rejected input
            // leaves the object as it was.
            if (string.IsNullOrEmpty(input))
                return false;

            // Split strips the separator, so each piece gets its CRLF appended again before
            // GDTField.TryParse sees it, including a last line that had none. Blank pieces are
            // removed, and lines that fail to parse are dropped without failing the whole message.
            var fields = input.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries)
                .Select(e => e + "\r\n")
                .Select(e => GDTField.TryParse(e, out var result) ? result : null)
                .Where(e => e != null)
                .ToList();
            var firstField = fields.FirstOrDefault();

            if (firstField == null)
                return false;

            // Only the first line that parsed is checked, so an unparseable line ahead of the
            // sentence id does not cause rejection. The sentence id content must equal
            // SentenceName exactly, e.g. a NewTestRequestObject accepts only "6302".
            if (firstField.GDTFieldCode != GDTFieldEnum.SentenceId)
                return false;

            if (firstField.Content != SentenceName)
                return false;

            // Each pass below matches a property only when a field's GDTFieldEnum name equals the
            // property name exactly. If a code repeats, the first such field wins.
            var properties = GetType().GetProperties();

            // Strings take the content unchanged. For this pass and the int, float and DateTime
            // passes, a property with no matching field keeps its current value.
            foreach (var property in properties.Where(e => e.PropertyType == typeof(string)))
                if (fields.FirstOrDefault(e => Enum.GetName(typeof(GDTFieldEnum), e.GDTFieldCode) == property.Name) != null)
                    property.SetValue(this, fields
                        .FirstOrDefault(e => Enum.GetName(typeof(GDTFieldEnum), e.GDTFieldCode) == property.Name).Content, null);

            // Content that is not an integer sets 0 rather than null.
            foreach (var property in properties.Where(e => e.PropertyType == typeof(int?)))
                if (fields.FirstOrDefault(e => Enum.GetName(typeof(GDTFieldEnum), e.GDTFieldCode) == property.Name) != null)
                    property.SetValue(this, int.TryParse(fields
                        .FirstOrDefault(e => Enum.GetName(typeof(GDTFieldEnum), e.GDTFieldCode) ==
                                             property.Name).Content, out var tempResult)
                        ? tempResult
                        : 0, null);

            // Invariant culture makes the dot the decimal separator whatever the machine's
            // culture, e.g. "72.5" gives 72.5f. Unparseable content gives 0f.
            foreach (var property in properties.Where(e => e.PropertyType == typeof(float?)))
                if (fields.FirstOrDefault(e => Enum.GetName(typeof(GDTFieldEnum), e.GDTFieldCode) == property.Name) != null)
                    property.SetValue(this, float.TryParse(fields
                        .FirstOrDefault(e => Enum.GetName(typeof(GDTFieldEnum), e.GDTFieldCode) ==
                                             property.Name).Content, NumberStyles.Float, CultureInfo.InvariantCulture, out var tempResult)
                        ? tempResult
                        : 0f, null);

            // The property name picks the format. A name containing "time" in any case, such as
            // TreatmentDataTimeSaved or ReadingTime, is read as HHmmss, e.g. "143005" gives
            // 14:30:05. Other names, such as PatientDateOfBirth or ReadingDate, are read as
            // ddMMyyyy. Content that does not fit the exact format sets null.
            foreach (var property in properties.Where(e => e.PropertyType == typeof(DateTime?)))
                if (fields.FirstOrDefault(e => Enum.GetName(typeof(GDTFieldEnum), e.GDTFieldCode) == property.Name) != null)
                    if (property.Name.ToLower().Contains("time"))
                        property.SetValue(this, DateTime.TryParseExact(fields
                            .FirstOrDefault(e => Enum.GetName(typeof(GDTFieldEnum), e.GDTFieldCode) ==
                                                 property.Name)?.Content, "HHmmss", CultureInfo.InvariantCulture,
                            DateTimeStyles.None, out var tempResult)
                            ? (DateTime?) tempResult
                            : null, null);
                    else
                        property.SetValue(this, DateTime.TryParseExact(fields
                            .FirstOrDefault(e => Enum.GetName(typeof(GDTFieldEnum), e.GDTFieldCode) ==
                                                 property.Name)?.Content, "ddMMyyyy", CultureInfo.InvariantCulture,
                            DateTimeStyles.None, out var tempResult)
                            ? (DateTime?) tempResult
                            : null, null);

            // If the field is absent, or its content is not an integer, the enum is set to -1,
            // which ToMessage treats as unset.
            foreach (var property in properties.Where(e => e.PropertyType.IsEnum))
                if (fields.FirstOrDefault(e => Enum.GetName(typeof(GDTFieldEnum), e.GDTFieldCode) == property.Name) != null)
                    property.SetValue(this,
                        Enum.ToObject(property.PropertyType,
                            int.TryParse(fields.FirstOrDefault(e =>
                                Enum.GetName(typeof(GDTFieldEnum), e.GDTFieldCode) == property.Name).Content, out var tempResult)
                                ? tempResult
                                : -1), null);
                else
                    property.SetValue(this, Enum.Parse(property.PropertyType, "-1"), null);

            // Lists match on enum name plus List, e.g. every Results field goes to ResultsList in
            // message order. Entries are appended to the list the property already holds, which
            // Init created empty, so a second TryParse on the same object adds to the earlier
            // entries.
            foreach (var property in properties.Where(e => e.PropertyType == typeof(List<string>)))
                foreach (var field in fields.Where(e =>
                    Enum.GetName(typeof(GDTFieldEnum), e.GDTFieldCode) + "List" == property.Name))
                    ((List<string>) property.GetValue(this, null)).Add(field.Content);

            // Keeps only the fields that parsed. A later ToMessage discards this and rebuilds the
            // list from the properties.
            Fields = fields.ToList();
            return true;
        }

        /// <summary>
        /// Method for serializing GDTMessage object to string.
        /// </summary>
        /// <returns></returns>
        public string ToMessage()
        {
            var sb = new StringBuilder(string.Empty);

            // Clearing drops whatever TryParse stored, including any length field read in, so the
            // output reflects the properties alone.
            Fields.Clear();

            var properties = GetType().GetProperties();

            // sentence name
            Fields.Add(new GDTField(SentenceName, GDTFieldEnum.SentenceId));

            // Every other property of a handled type needs a GDTFieldEnum member with the same
            // name, or Enum.Parse throws. Fields has none of the handled types, so it is skipped.
            // A SentenceId property, filled by TryParse from the record type field, is skipped
            // too, as that field is written above from SentenceName.
            foreach (var property in properties.Where(e => e.Name != nameof(SentenceName) && e.Name != nameof(SentenceLength) && e.Name != nameof(GDTFieldEnum.SentenceId)))
            {
                // Null and empty strings are left out, so clearing a string property removes its
                // field.
                if (property.PropertyType == typeof(string))
                {
                    if (!string.IsNullOrEmpty(((string)property.GetValue(this, null))))
                    Fields.Add(new GDTField((string)property.GetValue(this, null), (GDTFieldEnum)Enum.Parse(typeof(GDTFieldEnum), property.Name)));
                }
                else if (property.PropertyType == typeof(int?))
                {
                    // A null int? writes no field, and a set one is written with invariant
                    // formatting.
                    if (property.GetValue(this, null) != null)
                        Fields.Add(new GDTField(((int)property.GetValue(this, null)).ToString(CultureInfo.InvariantCulture),
                            (GDTFieldEnum)Enum.Parse(typeof(GDTFieldEnum), property.Name)));
                }
                else if (property.PropertyType == typeof(float?))
                {
                    // Invariant formatting keeps the dot that TryParse expects when reading back,
                    // e.g. 72.5f is written as "72.5".
                    if (property.GetValue(this, null) != null)
                        Fields.Add(new GDTField(((float)property.GetValue(this, null)).ToString(CultureInfo.InvariantCulture),
                            (GDTFieldEnum)Enum.Parse(typeof(GDTFieldEnum), property.Name)));
                }
                else if (property.PropertyType == typeof(DateTime?))
                {
                    // Uses the same name rule as TryParse: names containing "time" are written as
                    // HHmmss and others as ddMMyyyy, so each DateTime? property reads back in the
                    // format it was written.
                    if (property.GetValue(this, null) != null)
                        if (property.Name.ToLower().Contains("time"))
                            Fields.Add(new GDTField(((DateTime)property.GetValue(this, null)).ToString("HHmmss"),
                                (GDTFieldEnum)Enum.Parse(typeof(GDTFieldEnum), property.Name)));
                        else
                            Fields.Add(new GDTField(((DateTime)property.GetValue(this, null)).ToString("ddMMyyyy", CultureInfo.InvariantCulture),
                                (GDTFieldEnum)Enum.Parse(typeof(GDTFieldEnum), property.Name)));
                }
                else if (property.PropertyType.IsEnum)
                {
                    // A boxed enum is never null, so only -1, which TryParse sets for absent or
                    // malformed fields, suppresses output. The cast to int relies on an int
                    // underlying type. A freshly constructed object holds 0, which is written as
                    // "0".
                    if (property.GetValue(this, null) != null && ((int)property.GetValue(this, null)) != -1)
                        Fields.Add(new GDTField(((int)property.GetValue(this, null)).ToString(CultureInfo.InvariantCulture),
                            (GDTFieldEnum)Enum.Parse(typeof(GDTFieldEnum), property.Name)));
                }
                else if (property.PropertyType == typeof(List<string>))
                {
                    // Each entry becomes its own field, in list order. The code comes from cutting
                    // the last four characters, the List suffix, e.g. TestIdList gives TestId. An
                    // empty list adds nothing.
                    foreach (var e in ((List<string>)property.GetValue(this, null)))
                        Fields.Add(new GDTField(e,
                            (GDTFieldEnum)Enum.Parse(typeof(GDTFieldEnum), property.Name.Substring(0, property.Name.Length - 4))));
                }
            }

            // The sum covers only the fields already added, because the length field is not yet in
            // the list; the constant 9 + 5 is added to it. For example, fields totalling 300
            // characters give 314, padded by D5 to "00314". Inserting at index 1 places the field
            // right after the sentence id.
            Fields.Insert(1,
                new GDTField(string.Format("{0:D5}", Fields.Sum(e => e.ToString().Length) + 9 + 5),
                    GDTFieldEnum.SentenceLength));

            // Output order is sentence id, length field, then properties in the order reflection
            // returned them.
            Fields.ForEach(e =>
            {
                sb.Append(e.ToString());
            });

            return sb.ToString();
        }
    }

    /// <summary>
    /// Models a full result message. The constructor presets the sentence id, the version string
    /// and the responsible software entity. ToMessage writes these unless they are cleared, and
    /// TryParse overwrites them only when the incoming text carries those fields.
    /// </summary>
    public class TestDataTransferObject : GDTMessage
    {
        public TestDataTransferObject()
        {
            SentenceName = "6310";
            this.GDTVersion = "2.1";
            this.SoftwareEntityResponsible = "GARRIDOR d.o.o.";
        }

        /// <summary>
        /// ToMessage excludes this and SentenceLength by name; it writes both fields itself.
        /// </summary>
        public string SentenceId { get; set; }
        public string SentenceLength { get; set; }

        /// <summary>
        /// Every property name here must equal a GDTFieldEnum member name, or that name plus List
        /// for List&lt;string&gt; properties, otherwise ToMessage throws from Enum.Parse.
        /// </summary>
        public string GDTReceiver { get; set; }
        public string GDTSender { get; set; }
        /// <summary>
        /// For enum properties, -1 marks unset. TryParse stores -1 when the field is missing, and
        /// ToMessage then omits it.
        /// </summary>
        public GDTParser.V21.Enums.SetType SetTypeUsed { get; set; }
        public string GDTVersion { get; set; }

        public string SoftwareEntityResponsible { get; set; }
        public string SoftwareName { get; set; }
        public string SoftwareReleaseState { get; set; }

        public string PatientNumberOrLabel { get; set; }
        public string PatientPrefix { get; set; }
        public string PatientName { get; set; }
        public string PatientFirstName { get; set; }
        public DateTime? PatientDateOfBirth { get; set; }
        public string PatientTitle { get; set; }
        public string PatientSocialSecurityNumber { get; set; }
        public string PatientResidence { get; set; }
        public string PatientStreet { get; set; }
        public GDTParser.V21.Enums.InsuranceType PatientInsuranceStatus { get; set; }
        public GDTParser.V21.Enums.Gender PatientSex { get; set; }
        public float? PatientHeightIncm { get; set; }
        public float? PatientWeightInKg { get; set; }
        public string PatientFirstLanguage { get; set; }

        public string DeviceAndMethodSpecificField { get; set; }
        public DateTime? TreatmentDataDaySaved { get; set; }
        public DateTime? TreatmentDataTimeSaved { get; set; }
        /// <summary>
        /// The name must stay in step with the GDTFieldEnum member CurrentDiganosis, since matching
        /// is by string.
        /// </summary>
        public List<string> CurrentDiganosisList { get; set; }
        public List<string> ResultsList { get; set; }
        public List<string> ThirdPartyResultsList { get; set; }
        public List<string> CommentsList { get; set; }
        public List<string> ResultsFormattedTableTextList { get; set; }

        public List<string> FileAttributeList { get; set; }
        public string FileFormat { get; set; }
        public string FileContent { get; set; }
        public string FileReference { get; set; }
        public string OpenCategoryName { get; set; }
        public string OpenCategoryName_Alt { get; set; }
        public string OpenCategoryContent { get; set; }
        public string OpenCategoryContent_Alt { get; set; }

        /// <summary>
        /// Collects every TestId field in order. Each entry is written back as a separate TestId
        /// field.
        /// </summary>
        public List<string> TestIdList { get; set; }
        public string TestName { get; set; }
        public string TestMaterialId { get; set; }
        public string TestMaterialIndex { get; set; }
        public string TestMaterialName { get; set; }
        public string TestMaterialSpecification { get; set; }
        public string UnitForDataFloat { get; set; }
        public string DataFloat { get; set; }
        public string TestStatus { get; set; }
        public string ResultValue { get; set; }
        public string Unit { get; set; }
        /// <summary>
        /// Read and written as ddMMyyyy, while ReadingTime below contains "time" and uses HHmmss.
        /// </summary>
        public DateTime? ReadingDate { get; set; }
        public DateTime? ReadingTime { get; set; }
        public string StandardValueText { get; set; }
        public string StandardValueLowerThreshold { get; set; }
        public string StandardValueUpperThreshold { get; set; }
        public List<string> TestNotesList { get; set; }
        public List<string> ResultsTextList { get; set; }
        public string Signature { get; set; }
    }

    /// <summary>
    /// Models a request message with protobuf-net attributes. Its members 1 to 23 can reuse numbers
    /// from the base's 2 and 3, because protobuf-net encodes a ProtoInclude subtype's members in a
    /// nested message under tag 1. The GDT text mapping follows the same name rules as the other
    /// message class.
    /// </summary>
    [ProtoContract]
    public class NewTestRequestObject : GDTMessage
    {
        /// <summary>
        /// Sets the only sentence id TryParse accepts for this type and the one ToMessage writes
        /// first.
        /// </summary>
        public NewTestRequestObject() => SentenceName = "6302";

        [ProtoMember(1)]
        public string GDTReceiver { get; set; }

        [ProtoMember(2)]
        public string GDTSender { get; set; }
        [ProtoMember(3)]
        public string GDTVersion { get; set; }
        [ProtoMember(4)]
        public GDTParser.V21.Enums.SetType SetTypeUsed { get; set; }

        [ProtoMember(5)]
        public string SoftwareEntityResponsible { get; set; }
        [ProtoMember(6)]
        public string SoftwareName { get; set; }
        [ProtoMember(7)]
        public string SoftwareReleaseState { get; set; }

        [ProtoMember(8)]
        public string PatientNumberOrLabel { get; set; }
        [ProtoMember(9)]
        public string PatientPrefix { get; set; }
        [ProtoMember(10)]
        public string PatientName { get; set; }
        [ProtoMember(11)]
        public string PatientFirstName { get; set; }
        [ProtoMember(12)]
        public DateTime? PatientDateOfBirth { get; set; }
        [ProtoMember(13)]
        public string PatientTitle { get; set; }
        [ProtoMember(14)]
        public string PatientSocialSecurityNumber { get; set; }
        [ProtoMember(15)]
        public string PatientResidence { get; set; }
        [ProtoMember(16)]
        public string PatientStreet { get; set; }
        [ProtoMember(17)]
        public GDTParser.V21.Enums.InsuranceType PatientInsuranceStatus { get; set; }
        [ProtoMember(18)]
        public GDTParser.V21.Enums.Gender PatientSex { get; set; }
        [ProtoMember(19)]
        public float? PatientHeightIncm { get; set; }
        [ProtoMember(20)]
        public float? PatientWeightInKg { get; set; }
        [ProtoMember(21)]
        public string PatientFirstLanguage { get; set; }

        [ProtoMember(22)]
        public string DeviceAndMethodSpecificField { get; set; }
        /// <summary>
        /// A single string, so TryParse keeps only the first TestId field and ToMessage writes at
        /// most one.
        /// </summary>
        [ProtoMember(23)]
        public string TestId { get; set; }
    }

    /// <summary>
    /// Member names are matched by string to property names in TryParse and ToMessage. Renaming a
    /// member without its property makes ToMessage throw from Enum.Parse and makes TryParse leave
    /// the property unset.
    /// </summary>
    public enum GDTFieldEnum
    {
        SoftwareEntityResponsible = 102,
        SoftwareName = 103,
        SoftwareReleaseState = 132,

        PatientNumberOrLabel = 3000,
        PatientPrefix = 3100,
        PatientName = 3101,
        PatientFirstName = 3102,
        PatientDateOfBirth = 3103,
        PatientTitle = 3104,
        PatientSocialSecurityNumber = 3105,
        PatientResidence = 3106,
        PatientStreet = 3107,
        PatientInsuranceStatus = 3108,
        PatientSex = 3110,
        PatientHeightIncm = 3622,
        PatientWeightInKg = 3623,
        PatientFirstLanguage = 3628,

        TreatmentDataDaySaved = 6200,
        TreatmentDataTimeSaved = 6201,
        CurrentDiganosis = 6205,
        Results = 6220,
        ThirdPartyResults = 6221,
        NumberAdditionalLines = 6226,
        Comments = 6227,
        ResultsFormattedTableText = 6228,

        FileAttribute = 6302,
        FileFormat = 6303,
        FileContent = 6304,
        FileReference = 6305,
        OpenCategoryName = 6330,
        OpenCategoryName_Alt = 6398,
        OpenCategoryContent = 6331,
        OpenCategoryContent_Alt = 6399,

        /// <summary>
        /// ToMessage writes these two codes itself, not from same-named properties.
        /// </summary>
        SentenceId = 8000,
        SentenceLength = 8100,
        GDTReceiver = 8315,
        GDTSender = 8316,
        DeviceAndMethodSpecificField = 8402,

        TestId = 8410,
        TestName = 8411,
        TestStatus = 8418,
        ResultValue = 8420,
        Unit = 8421,
        TestMaterialId = 8428,
        TestMaterialIndex = 8429,
        TestMaterialName = 8430,
        TestMaterialSpecification = 8431,
        ReadingDate = 8432,
        UnitForDataFloat = 8437,
        DataFloat = 8438,
        ReadingTime = 8439,
        StandardValueText = 8460,
        StandardValueLowerThreshold = 8461,
        StandardValueUpperThreshold = 8462,
        TestNotes = 8470,
        ResultsText = 8480,
        Signature = 8990,

        SetTypeUsed = 9206,
        GDTVersion = 9218
    }
}
