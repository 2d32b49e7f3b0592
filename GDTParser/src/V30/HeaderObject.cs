/*
 * Converts between the fields of a header GDT object and typed properties, in both directions.
 * FromGDTObject accepts only objects whose type is one of the two header names and copies the
 * first field of each code into a property, with fallbacks for missing or unparseable values.
 * ToGDTObject builds a field list that starts with the header identifier and ends with an end
 * field counting the fields, then hands it to GDTObject.TryParse to get the object.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace GDTParser.V30
{
    /// <summary>
    /// Data Class of the GDT Header Object
    /// </summary>
    public class HeaderObject
    {
        public string ReceiverId { get; set; }
        public string SenderId { get; set; }

        public string SoftwareManufacturer { get; set; }
        public string Software { get; set; }
        public string ReleaseStage { get; set; }

        /// <summary>
        /// DateTime.MinValue stands for "no date": ToGDTObject leaves out the date field while it
        /// holds this value, and FromGDTObject falls back to it.
        /// </summary>
        public DateTime DateOfCreation = DateTime.MinValue;
        public int CharacterSetUsed = 3;

        public readonly string GDTVersion = "3.0";

        /// <summary>
        /// Standard constructor for an empty data Header object
        /// </summary>
        public HeaderObject() { }

        /// <summary>
        /// Returns false for null input, an unknown object type or a known non-header type, and
        /// then changes no property; otherwise every property below is overwritten from the first
        /// field with the matching code.
        /// </summary>
        public bool FromGDTObject(GDTObject input)
        {
            if (input == null) { return false; }
            if (input.IsKnownType)
            {
                if(input.ObjectType != GDTObjectType.Header && 
                    input.ObjectType != GDTObjectType.Header_English) { return false; }

                List<GDTField> inputList = input.ObjectData;

                ReceiverId = inputList.FirstOrDefault(e => e.GDTFieldCode == GDTFieldCode.GDTReceiverID)?.Content;
                SenderId = inputList.FirstOrDefault(e => e.GDTFieldCode == GDTFieldCode.GDTSenderID)?.Content;

                // A missing field gives null content, which TryParseExact rejects, so the date
                // becomes MinValue; "05032021" parses as 5 March 2021.
                DateOfCreation = DateTime.TryParseExact(inputList.FirstOrDefault(e => e.GDTFieldCode == GDTFieldCode.DateOfCreation)?.Content, "ddMMyyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime result)
                    ? result
                    : DateTime.MinValue;
                // A missing or non-numeric character set field gives 42, not the initial value of
                // 3.
                CharacterSetUsed = int.TryParse(inputList.FirstOrDefault(e => e.GDTFieldCode == GDTFieldCode.CharacterSet)?.Content, out var characterSetUsed) 
                    ? characterSetUsed 
                    : 42;

                // Missing fields here give empty strings, while ReceiverId and SenderId stay null;
                // ToGDTObject omits both cases alike.
                SoftwareManufacturer = (inputList.FirstOrDefault(e => e.GDTFieldCode == GDTFieldCode.SoftwareEngineer)?.Content ?? string.Empty);
                Software = (inputList.FirstOrDefault(e => e.GDTFieldCode == GDTFieldCode.Software)?.Content ?? string.Empty);
                ReleaseStage = (inputList.FirstOrDefault(e => e.GDTFieldCode == GDTFieldCode.ReleaseStage)?.Content ?? string.Empty);

                return true;
            }
            return false;
        }

        public GDTObject ToGDTObject()
        {
            // The identifier always uses the German header name, even if the object was read under
            // the English one.
            var output = new List<GDTField>() { new GDTField(GDTObjectType.Header, GDTFieldCode.ObjectIdentifier) };
            
            if (!string.IsNullOrEmpty(ReceiverId))
            {
                output.Add(new GDTField(ReceiverId, GDTFieldCode.GDTReceiverID));
            }
            if (!string.IsNullOrEmpty(SenderId))
            {
                output.Add(new GDTField(SenderId, GDTFieldCode.GDTSenderID));
            }
            if (DateOfCreation != DateTime.MinValue)
            {
                output.Add(new GDTField(DateOfCreation.ToString("ddMMyyyy", CultureInfo.InvariantCulture), GDTFieldCode.DateOfCreation));
            }

            output.Add(new GDTField(CharacterSetUsed.ToString(), GDTFieldCode.CharacterSet));
            output.Add(new GDTField(GDTVersion, GDTFieldCode.GDTVersion));

            if (!string.IsNullOrEmpty(SoftwareManufacturer))
            {
                output.Add(new GDTField(SoftwareManufacturer, GDTFieldCode.SoftwareEngineer));
            }
            if (!string.IsNullOrEmpty(Software))
            {
                output.Add(new GDTField(Software, GDTFieldCode.Software));
            }
            if (!string.IsNullOrEmpty(ReleaseStage))
            {
                output.Add(new GDTField(ReleaseStage, GDTFieldCode.ReleaseStage));
            }

            // The end field holds the field count including itself: identifier, character set and
            // version plus this field gives "4".
            output.Add(new GDTField((output.Count() + 1).ToString(), GDTFieldCode.ObjectIdentifierEnd));

            // The first and last codes meet GDTObject.TryParse's checks, so result is not null
            // here.
            GDTObject.TryParse(output, out GDTObject result);

            return result;
        }
    }
}
