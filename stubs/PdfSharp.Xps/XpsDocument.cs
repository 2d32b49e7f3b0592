// Stand-in for PdfSharp.Xps (not served): the XPS package handed to XpsConverter, kept as the stream it was written to.
using System.IO;

namespace PdfSharp.Xps.XpsModel
{
    public class XpsDocument
    {
        internal Stream Stream { get; private set; }

        public static XpsDocument Open(Stream stream)
        {
            return new XpsDocument { Stream = stream };
        }
    }
}
