// Stand-in for the Windows API Code Pack's common file dialog (not served): hands on to the Windows
// Forms folder dialog, or to the Windows Forms file dialog when no folder is picked.
using System.Windows.Forms;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        None = 0,
        Ok = 1,
        Cancel = 2
    }

    public class CommonOpenFileDialog
    {
        public bool IsFolderPicker { get; set; }

        public string Title { get; set; }

        public string FileName { get; private set; }

        public CommonFileDialogResult ShowDialog()
        {
            if (IsFolderPicker)
            {
                using (FolderBrowserDialog dialog = new FolderBrowserDialog { Description = Title })
                {
                    if (dialog.ShowDialog() != DialogResult.OK)
                        return CommonFileDialogResult.Cancel;
                    FileName = dialog.SelectedPath;
                }
            }
            else
            {
                using (OpenFileDialog dialog = new OpenFileDialog { Title = Title })
                {
                    if (dialog.ShowDialog() != DialogResult.OK)
                        return CommonFileDialogResult.Cancel;
                    FileName = dialog.FileName;
                }
            }
            return CommonFileDialogResult.Ok;
        }
    }
}
