/*
 * Base for printable report controls: it renders a fresh copy of the form onto one fixed page and
 * either converts it to PDF or sends it to a printer. PrintToPDF and Print both go through
 * CreatePage, which calls the virtual GetCopy so each derived form supplies a new instance bound
 * to its model, then sizes and lays that copy out by hand. PrintToPDF writes the page into an
 * in-memory XPS package and hands it to PdfSharp's XpsConverter; Print passes the page's paginator
 * to a PrintDialog. Failures in either path show a localized message instead of throwing.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.IO.Packaging;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Xps.Packaging;
using Microsoft.Win32;
using PdfSharp.Xps;

namespace AbpiMdApp.Report
{
    public class PrintoutFormBase : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Page size in WPF device-independent units of 1/96 inch: 768 by 1104 is 8 by 11.5 inches.
        /// </summary>
        private readonly float PageHeight = 1104f;
        private readonly float PageWidth = 768f;

        public event PropertyChangedEventHandler PropertyChanged;

        public string PrintToPDF(string filename = "", string fileNameSuggestion = "")
        {
            // Refreshes bindings and layout first; a null property name tells listeners that every
            // property changed.
            InvalidateVisual();
            NotifyPropertyChanged(null);
            UpdateLayout();
            // Starts as true so a caller-supplied filename skips the dialog and goes straight to
            // export.
            bool? result = true;
            if (string.IsNullOrWhiteSpace(filename))
            {
                SaveFileDialog saveDialog = new SaveFileDialog
                {
                    CheckPathExists = true,
                    DefaultExt = "*.pdf",
                    Filter = "Adobe Acrobat File|*.pdf",
                    FileName = fileNameSuggestion
                };
                result = saveDialog.ShowDialog();
                // On cancel, filename keeps its blank value, nothing is written, and that value is
                // returned.
                if (result.GetValueOrDefault())
                {
                    filename = saveDialog.FileName;
                }
            }
            if (result.GetValueOrDefault())
            {
                try
                {
                    // The XPS exists only in this memory stream; the XpsDocument and package are
                    // closed to complete it before PdfSharp opens the stream.
                    MemoryStream stream = new MemoryStream();
                    Package package = Package.Open(stream, FileMode.Create);
                    FixedDocument document = new FixedDocument();
                    PageContent pageContent = new PageContent();
                    FixedPage page = CreatePage();
                    ((IAddChild)pageContent).AddChild(page);
                    document.Pages.Add(pageContent);
                    XpsDocument xpsDocument = new XpsDocument(package);
                    XpsDocument.CreateXpsDocumentWriter(xpsDocument).Write(document);
                    xpsDocument.Close();
                    package.Close();
                    XpsConverter.Convert(PdfSharp.Xps.XpsModel.XpsDocument.Open(stream), filename, 0);
                }
                catch (Exception)
                {
                    // Any failure while building or converting is reported by a localized message,
                    // and the path is still returned.
                    MessageBox.Show(Localization.Get("CouldNotSaveFile"));
                }
            }
            return filename;
        }

        /// <summary>
        /// Derived forms override this to return a new instance with their model; the base returns
        /// an empty control, so printing needs an override to show anything.
        /// </summary>
        public virtual PrintoutFormBase GetCopy()
        {
            return new PrintoutFormBase();
        }

        public PrintDialog Print(PrintDialog dialog = null)
        {
            // A dialog passed in is used without being shown, so the returned dialog lets a caller
            // print further forms with the same printer settings.
            bool? result = true;
            if (dialog == null)
            {
                dialog = new PrintDialog();
                result = dialog.ShowDialog();
            }
            if (result.GetValueOrDefault())
            {
                try
                {
                    FixedDocument document = new FixedDocument();
                    PageContent pageContent = new PageContent();
                    FixedPage page = CreatePage();
                    ((IAddChild)pageContent).AddChild(page);
                    document.Pages.Add(pageContent);
                    dialog.PrintDocument(document.DocumentPaginator, "PelraDex_export.xps");
                }
                catch (Exception)
                {
                    MessageBox.Show(Localization.Get("CouldNotSaveFile"));
                }
                return dialog;
            }
            // Null only when the user cancels the dialog.
            return null;
        }

        public void NotifyPropertyChanged(string property)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }

        /// <summary>
        /// Uses a copy instead of this control, because an element already in a window cannot also
        /// become a FixedPage child; the copy is never shown, so it is measured, arranged and
        /// updated by hand.
        /// </summary>
        private FixedPage CreatePage()
        {
            FixedPage page = new FixedPage
            {
                Width = PageWidth,
                Height = PageHeight,
                Margin = new Thickness(20d, 0d, 20d, 0d),
                ClipToBounds = false
            };
            PrintoutFormBase copy = GetCopy();
            copy.InvalidateVisual();
            copy.NotifyPropertyChanged(null);
            copy.Height = PageHeight;
            // 768 minus 40 leaves 728 units, filling the page inside its 20-unit left and right
            // margins.
            copy.Width = PageWidth - 40f;
            copy.Measure(new Size(PageWidth - 40f, PageHeight));
            copy.Arrange(new Rect(0d, 0d, PageWidth - 40f, PageHeight));
            copy.UpdateLayout();
            page.Children.Add(copy);
            return page;
        }
    }
}
