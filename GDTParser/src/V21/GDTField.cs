/*
 * Holds one GDT line as its text content plus a numeric field code, serialisable through protobuf
 * members 1 and 2. TryParse reads a line whose first three digits give the whole line's length and
 * whose next four give the field code. ToString writes the same layout back.
 */
using ProtoBuf;
using System;

namespace GDTParser.V21
{
    [ProtoContract]
    public class GDTField
    {
        [ProtoMember(1)]
        public String Content { get; set; }

        /// <summary>
        /// According to GDT convensions
        /// </summary>
        private int Length => Content.Length + 4 + 3 + 2; // +4 = Length of GDTField code as described in GDT, +3 = Length of line number field, +2 = Length for CRLF at the endof lines

        [ProtoMember(2)]
        public GDTFieldEnum GDTFieldCode { get; set; }

		public GDTField()
		{

		}

		public GDTField(String Content, GDTFieldEnum FieldCode)
		{
			this.Content = Content;
			this.GDTFieldCode = FieldCode;
		}

		public GDTField(GDTFieldEnum FieldCode)
		{
			this.Content = String.Empty;
			this.GDTFieldCode = FieldCode;
		}

		public static bool TryParse(string Line, out GDTField Result)
		{
			Result = null;

			// Nine characters is the smallest line possible: three length digits, four code digits
			// and CRLF.
			if ((Line?.Length ?? 0) < 9)
			{
				return false;
			}

			if (!int.TryParse(Line.Substring(0, 3), out int lengthInDocument) || !Enum.TryParse(Line.Substring(3, 4), out GDTFieldEnum fieldCode))
			{
				return false;
			}

			// The length prefix must equal the whole line as passed, so a line given without its
			// CRLF fails here.
			if (lengthInDocument != Line.Length)
			{
				return false;
			}

			// Enum.TryParse accepts any numeric text, even one that names no member, so membership
			// is checked separately.
			if (!Enum.IsDefined(typeof(GDTFieldEnum), fieldCode))
			{
				return false;
			}

			// TrimEnd removes the trailing CRLF, along with any other trailing whitespace in the
			// content.
			var content = Line.Substring(7).TrimEnd();
			Result = new GDTField(content, fieldCode);

			return true;
		}

		public override string ToString() => $"{Length:D3}{(int)GDTFieldCode:D4}{Content}\r\n";
    }
}
