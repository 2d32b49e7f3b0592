// Stand-in for PdfSharp.Xps (not served): writes the fixed pages of an XPS package to a PDF, each page drawn by WPF
// as a picture and placed on a PDF page of the same size with PdfSharpCore.
using System;
using System.IO;
using System.IO.Packaging;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;

namespace PdfSharp.Xps
{
    public static class XpsConverter
    {
        /// <summary>
        /// Pictures are drawn at 192 dpi; WPF sizes are in 1/96 inch and PDF sizes in points (1/72 inch).
        /// </summary>
        private const double Dpi = 192;

        /// <summary>
        /// Converts the fixed document at docIndex of the package's document sequence.
        /// </summary>
        public static void Convert(XpsModel.XpsDocument xpsDocument, string pdfFilename, int docIndex)
        {
            // Pages find their parts through a pack URI, so the package is registered under one while it is read.
            Uri uri = new Uri("pack://" + Guid.NewGuid().ToString("N") + ".xps");
            using (Package package = Package.Open(xpsDocument.Stream, FileMode.Open, FileAccess.Read))
            using (PdfDocument pdf = new PdfDocument())
            {
                PackageStore.AddPackage(uri, package);
                try
                {
                    System.Windows.Xps.Packaging.XpsDocument xps = new System.Windows.Xps.Packaging.XpsDocument(package, CompressionOption.NotCompressed, uri.AbsoluteUri);
                    DocumentPaginator pages = xps.GetFixedDocumentSequence().References[docIndex].GetDocument(false).DocumentPaginator;
                    for (int i = 0; i < pages.PageCount; i++)
                    {
                        DocumentPage page = pages.GetPage(i);
                        RenderTargetBitmap bitmap = new RenderTargetBitmap((int)Math.Ceiling(page.Size.Width * Dpi / 96), (int)Math.Ceiling(page.Size.Height * Dpi / 96), Dpi, Dpi, PixelFormats.Pbgra32);
                        bitmap.Render(page.Visual);
                        PngBitmapEncoder png = new PngBitmapEncoder();
                        png.Frames.Add(BitmapFrame.Create(bitmap));
                        MemoryStream picture = new MemoryStream();
                        png.Save(picture);

                        PdfPage pdfPage = pdf.AddPage();
                        pdfPage.Width = XUnit.FromPoint(page.Size.Width * 72 / 96);
                        pdfPage.Height = XUnit.FromPoint(page.Size.Height * 72 / 96);
                        using (XGraphics gfx = XGraphics.FromPdfPage(pdfPage))
                        {
                            gfx.DrawImage(XImage.FromStream(() => new MemoryStream(picture.ToArray())), 0, 0, pdfPage.Width, pdfPage.Height);
                        }
                    }
                    xps.Close();
                }
                finally
                {
                    PackageStore.RemovePackage(uri);
                }
                pdf.Save(pdfFilename);
            }
        }
    }
}
