// Stand-in for the PelraDexValidator assembly (not available): only mValidator.Encode, which writes the
// upload's "deviceid" header. The value is Base64 of the UTF-8 bytes, so any user name becomes plain
// header-safe ASCII; the mRECORDS stand-in service (stubs/mRECORDSServer) decodes it the same way.
using System;
using System.Text;

namespace PelraDexValidator
{
    public static class mValidator
    {
        public static string Encode(string value)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(value));
        }
    }
}
