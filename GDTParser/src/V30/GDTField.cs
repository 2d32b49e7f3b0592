using System;
using System.Linq;

namespace GDTParser.V30
{
    /// <summary>
    /// GDT Field within a dataset 
    /// </summary>
    public class GDTField
    {
        /// <summary>
        /// The content of the field without leading fields
        /// </summary>
        public string Content { get; set; }

        /// <summary>
        /// Length of the line automatically calculated
        /// </summary>
        private int Length
        {
            get
            {
                // Line length is the content plus 3 length digits, 4 code digits and the
                // two-character CRLF; content "ABC" gives 12.
                return Content.Length + 4 + 3 + 2;
            }
        }

        /// <summary>
        /// The field code according to GDT specification
        /// </summary>
        public GDTFieldCode GDTFieldCode { get; set; }

        /// <summary>
        /// Constructor with content and field code inputs
        /// </summary>
        /// <param name="Content">The content of the field to create</param>
        /// <param name="FieldCode">The field code to set</param>

        public GDTField(string Content, GDTFieldCode FieldCode)
        {
            this.Content = Content;
            this.GDTFieldCode = FieldCode;
        }

        /// <summary>
        /// Returns a GDT line ready to send
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Length and code are zero-padded to 3 and 4 digits; a length above 999 prints more
            // than three digits and no longer fits the fixed layout.
            return string.Format("{0:D3}{1:D4}{2}\r\n", Length, (int)GDTFieldCode, Content);
        }

        /// <summary>
        /// Tries to parse a GDTField out of a line from a GDTRecord
        /// </summary>
        /// <param name="Line">A string which must contain a proper GDT Field</param>
        /// <param name="Result">The resulting GDTField if the function was successful</param>
        /// <returns>A boolean if the string could be parsed into a GDTField or not</returns>
        public static bool TryParse(string Line, out GDTField Result)
        {
            Result = null;

            // Nine characters is the shortest possible line: 3 length digits, 4 code digits and
            // the trailing CRLF.
            if ((Line?.Length ?? 0) < 9)
            {
                return false;
            }

            if (!int.TryParse(Line.Substring(0, 3), out int lengthInDocument) ||
                !Enum.TryParse(Line.Substring(3, 4), out GDTFieldCode fieldCode))
            {
                return false;  // cannot parse integer or enum
            }
            // The declared length must equal the whole line including CRLF, so callers have to
            // pass the line with its line break.
            if (lengthInDocument != Line.Length)
            {
                return false;
            }

            // Enum.TryParse accepts any number, so undefined codes are rejected separately here.
            if (!Enum.IsDefined(typeof(GDTFieldCode), fieldCode))
            {
                return false; // fieldCode is not a valid one but just in between of max and min
            }

            // Content still ends with the CRLF that counted toward the length; TrimEnd with an
            // empty array strips trailing whitespace, which also removes it.
            string content = Line.Substring(7).TrimEnd(new char[0]);
            Result = new GDTField(content, fieldCode);

            return true;
        }

    }
}
