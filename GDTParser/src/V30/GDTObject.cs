using System;
using System.Collections.Generic;
using System.Linq;

namespace GDTParser.V30
{
    /// <summary>
    /// A super type for all GDT Objects
    /// </summary>
    public class GDTObject
    {
        /// <summary>
        /// A block keeps its fields including the opening and closing fields, in the order they
        /// arrived.
        /// </summary>
        public List<GDTField> ObjectData = new List<GDTField>();

        public string ObjectType = GDTObjectType.Unknown;

        /// <summary>
        /// Standard constructor for the GDT Object
        /// </summary>
        /// <param name="ObjectFields"></param>
        private GDTObject(List<GDTField> ObjectFields)
        {
            ObjectData = ObjectFields;
        }

        /// <summary>
        /// Tries to parse a set of GDT Fields into a GDT Object
        /// </summary>
        /// <param name="ObjectData"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        public static bool TryParse(List<GDTField> ObjectData, out GDTObject result)
        {
            result = null;
            // A block needs at least its opening and closing field, so null or a single field
            // fails.
            if ((ObjectData?.Count ?? 0) <= 1)
            {
                return false;
            }

            GDTField firstField = ObjectData.First();
            GDTField lastField = ObjectData.Last();

            if (firstField.GDTFieldCode != GDTFieldCode.ObjectIdentifier ||
                lastField.GDTFieldCode != GDTFieldCode.ObjectIdentifierEnd)
            {
                return false;
            }

            string objectType = GDTObjectType.Unknown;
            // An unrecognised type name still yields a valid block, only with ObjectType left
            // Unknown.
            if (GDTObjectType.Contains(firstField.Content))
            {
                objectType = firstField.Content;
            }

            // The list is kept by reference, not copied, so later changes to it show in the block.
            result = new GDTObject(ObjectData)
            {
                ObjectType = objectType
            };

            return true;
        }

        /// <summary>
        /// Shows if the current object instance has a known 'En-Bloc' type which is known within GDT
        /// </summary>
        public bool IsKnownType
        {
            get
            {
                return ObjectType != GDTObjectType.Unknown;
            }
        }

    }
}
