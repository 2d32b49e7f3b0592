/*
 * Integer-coded enumerations for patient gender, insurance type and character set type; each
 * member's number is its code.
 */
using System;

namespace GDTParser.V21
{
    namespace Enums
    {
        [Flags]
        public enum Gender
        {
            Unknown = 0,
            Male = 1,
            Female = 2
        }

        [Flags]
        public enum InsuranceType
        {
            /// <summary>
            /// Unknown is -1 rather than 0, so a zero value matches no named member.
            /// </summary>
            Unknown = -1,
            Member = 1,
            FamilyInsurance = 3,
            Pensioner = 5
        }

        [Flags]
        public enum SetType
        {
            SevenBit = 1,
            IBM437 = 2,
            ISO8859_1_CP_1252 = 3
        }
    }
}
