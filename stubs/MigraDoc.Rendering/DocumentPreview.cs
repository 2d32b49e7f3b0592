// Stand-in for MigraDoc's WinForms preview control (MigraDocCore has no GDI renderer): a plain control that only
// lays out the document given as DDL, so that its renderer can be asked for pages.
using MigraDocCore.DocumentObjectModel.IO;

namespace MigraDocCore.Rendering.Forms
{
    public class DocumentPreview : System.Windows.Forms.UserControl
    {
        public DocumentRenderer Renderer { get; private set; }

        public string Ddl
        {
            set
            {
                Renderer = new DocumentRenderer(DdlReader.DocumentFromString(value));
                Renderer.PrepareDocument();
            }
        }
    }
}
