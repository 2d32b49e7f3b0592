// Stand-in for PDFsharp's XGraphics.FromGraphics (GDI build only; PdfSharpCore draws to PDF alone): a plain
// stand-in that refuses, as there is no GDI drawing surface for XGraphics here.
using System;

namespace PdfSharpCore.Drawing
{
    public static class XGraphicsFromGraphics
    {
        extension(XGraphics)
        {
            public static XGraphics FromGraphics(System.Drawing.Graphics graphics, XSize size)
            {
                throw new NotSupportedException("PdfSharpCore cannot draw on a System.Drawing.Graphics.");
            }
        }
    }
}
