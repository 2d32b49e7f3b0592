// Stand-in for MigraDoc's GDI print document (MigraDocCore has no GDI renderer): printing goes to a printer, a
// device, so this plain stand-in takes the laid-out document and runs the print job of its base class, drawing nothing.
namespace MigraDocCore.Rendering.Printing
{
    public class MigraDocPrintDocument : System.Drawing.Printing.PrintDocument
    {
        public MigraDocPrintDocument(DocumentRenderer renderer)
        {
        }
    }
}
