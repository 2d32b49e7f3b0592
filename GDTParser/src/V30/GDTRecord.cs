using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace GDTParser.V30
{
    /// <summary>
    /// GDT Record Class
    /// </summary>
    public class GDTRecord
    {
        public List<GDTField> Fields = new List<GDTField>();
        public List<GDTObject> DiscoveredObjects = new List<GDTObject>();

        public GDTRecordType RecordType = GDTRecordType.Unknown;

        /// <summary>
        /// Standard constructor to create a new GDTRecord with known inputs
        /// </summary>
        /// <param name="Fields">Fields to be added to the record</param>
        /// <param name="Objects">Objects to be added to the record</param>
        /// <param name="Type">The GDT 3.0 defined record type</param>
        public GDTRecord(List<GDTField> Fields, List<GDTObject> Objects, GDTRecordType Type)
        {
            this.Fields = Fields;
            this.DiscoveredObjects = Objects;
            this.RecordType = Type;
        }

        /// <summary>
        /// Basic constructor setting only record type
        /// </summary>
        /// <param name="Type">The GDT 3.0 defined record type</param>
        public GDTRecord(GDTRecordType Type)
        {
            this.RecordType = Type;
        }

        /// <summary>
        /// Returns the full string message ready to send
        /// </summary>
        /// <returns>the GDTMessage as a string ready to send</returns>
        public string ToMessage()
        {
            // The record type always comes first, and the length field is inserted right after it
            // once the total is known.
            List<GDTField> message = new List<GDTField>() { new GDTField(((int)RecordType).ToString(), GDTFieldCode.RecordIdentifier) };
            
            message.AddRange(DiscoveredObjects.SelectMany(e => e.ObjectData));
            // Record-level control fields are dropped here so parsed records can be written again
            // without doubling them.
            message.AddRange(Fields.Where(e => e.GDTFieldCode != GDTFieldCode.RecordIdentifier && e.GDTFieldCode != GDTFieldCode.RecordEnd && e.GDTFieldCode != GDTFieldCode.LengthOfRecord));

            // Adds two: one for this end field itself and one for the length field inserted below.
            message.Add(new GDTField((message.Count() + 2).ToString(), GDTFieldCode.RecordEnd)); // Plus the length record field

            // The 13 covers the length field line, which is 4 content digits plus 9 framing
            // characters and cannot be measured before it exists.
            int messageLength = message.Sum(e => e.ToString().Length) + 13;

            // Formatted with four digits to keep the length field exactly 13 characters as counted
            // above.
            message.Insert(1, new GDTField(messageLength.ToString("D4"), GDTFieldCode.LengthOfRecord));

            StringBuilder stringBuilder = new StringBuilder();

            foreach (GDTField field in message)
            {
                stringBuilder.Append(field.ToString());
            }

            return stringBuilder.ToString();
        }


        /// <summary>
        /// Tries to Parse a string of unknown content into a GDTRecord
        /// </summary>
        /// <param name="MessageContents">a string that is expected to be a full GDT-Conformant set of fields</param>
        /// <param name="result">the Resulting GDTRecord which can be created out of the contents</param>
        /// <param name="IgnoreStandard">Whether to ignore errors which would make the resulting string non-conformant to the GDT Standard</param>
        /// <returns></returns>
        public static bool TryParse(string MessageContents, out GDTRecord result, bool IgnoreStandard = false)
        {
            result = null;
            try
            {
                // Lines are split on CRLF and given the CRLF back, because each field's declared
                // length includes it.
                List<string> lines = MessageContents.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).Select(e => e + "\r\n").ToList();
                List<GDTField> fieldList = new List<GDTField>();

                // Check for basic compliance in lines

                foreach (string line in lines)
                {
                    if (GDTField.TryParse(line, out GDTField field))
                    {
                        fieldList.Add(field);
                    }
                    else
                    {
                        // A single malformed line rejects the whole record.
                        return false;
                    }
                }

                // A record needs at least its identifier and one further field.
                if (fieldList.Count() <= 1) { return false; }

                GDTField firstField = fieldList.First();
                GDTField lastField = fieldList.Last();

                if (firstField.GDTFieldCode != GDTFieldCode.RecordIdentifier)
                {
                    return false;
                }

                if (!IgnoreStandard)
                {
                    // GDT has a format constraint to have the length of the fields at the end for correct transmission
                    if (lastField.GDTFieldCode != GDTFieldCode.RecordEnd)
                    {
                        return false;
                    }

                    if (!int.TryParse(lastField.Content, out int fieldCount))
                    {
                        return false; // tried to parse string into interger but could not do so
                    }

                    // The end field holds the number of fields in the record, counting itself.
                    if (fieldCount != fieldList.Count())
                    {
                        return false;  // number of fields here not the length of the transmitted record
                    }
                }

                if (!Enum.TryParse(firstField.Content, out GDTRecordType parsedType))
                {
                    return false; // tried to parse string into enum but could not do so
                }

                if (!Enum.IsDefined(typeof(GDTRecordType), parsedType))
                {
                    return false; // parsedType is not a valid one but just in between of max and min
                }

                // Retrieve "Object"-Level Fields from Main Fields
                List<GDTObject> objectList = new List<GDTObject>();

                // Blocks are cut lazily from the field list: skip to an opening field, then take
                // fields up to the closing one.
                IEnumerable<GDTField> remainingFields = fieldList.AsEnumerable();

                while (remainingFields.Any())
                {
                    remainingFields = remainingFields.SkipWhile(e => e.GDTFieldCode != GDTFieldCode.ObjectIdentifier);
                    // TakeWhile stops before the closing field, so one more field is taken to hand
                    // the block on with its end field.
                    var blockFields = remainingFields.TakeWhile(e => e.GDTFieldCode != GDTFieldCode.ObjectIdentifierEnd);

                    // If no opening field remains, the skipped sequence is empty and the loop
                    // ends.
                    if (blockFields.Count() > 0)
                    {
                        if (GDTObject.TryParse(remainingFields.Take(blockFields.Count() + 1).ToList(), out GDTObject objectResult))
                        {
                            objectList.Add(objectResult);
                        }

                        remainingFields = remainingFields.Skip(blockFields.Count());
                    }
                }

                // The fields of blocks that were found are taken out of fieldList, so each field is
                // either in Fields or in DiscoveredObjects, and ToMessage writes it once.
                fieldList.RemoveAll(e => e.GDTFieldCode == GDTFieldCode.RecordIdentifier || e.GDTFieldCode == GDTFieldCode.RecordEnd || e.GDTFieldCode == GDTFieldCode.LengthOfRecord || objectList.Any(o => o.ObjectData.Contains(e)));

                result = new GDTRecord(fieldList, objectList, parsedType);

                return true;
            }
            catch (Exception)
            {
                // Any exception, including a null input string, is reported as a parse failure.
                return false;
            }
        }


    }
}
