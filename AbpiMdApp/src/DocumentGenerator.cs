/*
 * Builds the measurement report as a MigraDoc document from a DocumentViewModel and then saves it
 * as a PDF, prints it, or renders its first page to a bitmap. SavePdf, PrintDocument and
 * GenerateImage are the ways out; the first two call GenerateDocument themselves, while
 * GenerateImage takes a document that was already built. GenerateDocument first calls
 * DefineStyles, because every paragraph it adds refers to those styles by name. It then takes one
 * of two layouts: a three-site layout (arm, left ankle, right ankle) with an ABPI table and PWV
 * box, or a single-arm layout for a DocumentBrachialViewModel. The static constructor sets the
 * image source that every ImageSource.FromFile call depends on.
 */
using System;
using System.Linq;
using AbpiMdApp.Converters;
using PdfSharpCore.Drawing;
using MigraDocCore.DocumentObjectModel.MigraDoc.DocumentObjectModel.Shapes;
using System.IO;

namespace AbpiMdApp
{
    // The code names MigraDoc and PdfSharp; MigraDocCore and PdfSharpCore stand under those names. The aliases are
    // inside the namespace, as MigraDocCore itself holds a namespace MigraDoc.
    using MigraDoc = MigraDocCore;
    using PdfSharp = PdfSharpCore;

	/// <summary>
	/// Has only static members and keeps no state between calls; each call to GenerateDocument
	/// builds a new document.
	/// </summary>
	public class DocumentGenerator
    {
        /// <summary>
        /// The runtime runs this before the first static member is used, so the image source is set
        /// before any logo or chart file is loaded.
        /// </summary>
        static DocumentGenerator()
        {
            // MigraDocCore reads image files through the image source set here, PdfSharpCore's one on ImageSharp.
            ImageSource.ImageSourceImpl = new PdfSharpCore.Utils.ImageSharpImageSource<SixLabors.ImageSharp.PixelFormats.Rgba32>();
        }

        /// <summary>
        /// The document is laid out and rendered before the try block, so an exception from
        /// GenerateDocument or from rendering reaches the caller. Only the save is guarded. If the
        /// save fails for any reason, the exception is swallowed and the user sees a localized
        /// warning box; the caller gets no return value telling it whether the file was written.
        /// </summary>
        public static void SavePdf(DocumentViewModel model, string fileName)
        {
            var document = GenerateDocument(model);
            // The true argument asks PdfSharp for Unicode text encoding in the PDF. The renderer
            // has to hold the document before PrepareRenderPages and RenderDocument run, and those
            // two must run in this order before PdfDocument holds any pages.
            var render = new MigraDoc.Rendering.PdfDocumentRenderer(true)
                         {
                             Document = document
                         };
            render.PrepareRenderPages();
            render.RenderDocument();

            try
            { 
                render.PdfDocument.Save(fileName);
            }
            catch
            {
                System.Windows.Forms.MessageBox.Show(Localization.Get("CouldNotSaveFile"), "Warning", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Prints through Windows Forms with the printer settings the caller picked.
        /// PrepareDocument runs the layout, and it must come before the print document is built
        /// from the renderer. The print document is disposed once Print returns.
        /// </summary>
        public static void PrintDocument(DocumentViewModel model, System.Drawing.Printing.PrinterSettings ps)
        {
            var document = GenerateDocument(model);

            // Create a renderer for the MigraDoc document.
            var _docRenderer = new MigraDoc.Rendering.DocumentRenderer(document);

            // For technical reasons, MigraDoc needs the current Graphics object
            // to layout the document.
            _docRenderer.PrepareDocument();

            using (MigraDoc.Rendering.Printing.MigraDocPrintDocument printDoc = new MigraDoc.Rendering.Printing.MigraDocPrintDocument(_docRenderer))
            {
                printDoc.PrinterSettings = ps;
                printDoc.Print();
            }
        }

        /// <summary>
        /// Combines the three per-site error codes with bitwise OR, so a code set at more than one
        /// site shows up once in the combined value. Only the first entry of the resulting list is
        /// passed to the helper, which means one description is shown even when several errors
        /// exist. GenerateDocument calls this only when the combined value is nonzero.
        /// </summary>
        private static string GetErrorDescription(ErrorData data)
        {
            var errors = ErrorData.ErrorNumberToErrorList(data.BrachialError | data.LeftAnkleError | data.RightAnkleError);
            
            return MeasurementErrorHelper.GetErrorDescription(errors.FirstOrDefault());
        }

        /// <summary>
        /// Chooses the layout from the runtime type of the model, not from any flag. Both branches
        /// compute pageWith as page width minus the left and right margins, in points, and size the
        /// frames and tables from it. Both branches also change DefaultPageSetup.TopMargin after
        /// the section has been added, so that setting is made after AddSection and not before.
        /// </summary>
        public static MigraDoc.DocumentObjectModel.Document GenerateDocument(DocumentViewModel model)
        {
            if (!(model is DocumentBrachialViewModel))
            {
                //  Create a MigraDoc document
                MigraDoc.DocumentObjectModel.Document document = new MigraDoc.DocumentObjectModel.Document();

                //  Define styles
                DefineStyles(document);

                //  Create a section
                MigraDoc.DocumentObjectModel.Section section = document.AddSection();

                //  We want the document to be printed on the whole page withou
                //  having headers or footers. We need to calculate available page width
                //  for proper element sizing.
                float pageWith = document.DefaultPageSetup.PageWidth - document.DefaultPageSetup.LeftMargin - document.DefaultPageSetup.RightMargin;

                // Reassigned again and again as the document grows. Each assignment points at the
                // most recent paragraph, and the Format changes that follow apply to that
                // paragraph only.
                MigraDoc.DocumentObjectModel.Paragraph paragraph;

                //  Institution details header
                if (model.Institution.PrintDetails)
                {
                    // Top margin in points. It is 40 when the institution block is printed in the
                    // header and 122 when it is not, which leaves a fixed blank strip at the top
                    // of the page.
                    document.DefaultPageSetup.TopMargin = 40;

                    //  Institution title
                    paragraph = section.AddParagraph(model.Institution.Title, "Heading1");

                    //  Table with logo and address
                    paragraph = section.Headers.Primary.AddParagraph();
                    // This paragraph belongs to the primary page header, not to the body. The logo
                    // therefore repeats on every page, 40pt below the header's top edge.
                    paragraph.Format.SpaceBefore = "40pt";

                    //  Logo
                    if(File.Exists(model.Institution.Logo) && model.Institution.Logo != "SampleImages\\yourLogo.jpg")
                    {
                        // The System.Drawing image is opened only to compare its pixel height and
                        // width; the using block disposes it right away. A path equal to the
                        // literal in the condition above is never drawn, even when that file
                        // exists.
                        using (System.Drawing.Image logo = System.Drawing.Image.FromFile(model.Institution.Logo))
                        {
                            MigraDoc.DocumentObjectModel.Shapes.Image image = paragraph.AddImage(ImageSource.FromFile(model.Institution.Logo));
                            // Fixes the longer side and lets LockAspectRatio scale the other one.
                            // For example, a 300 x 600 px logo is taller than wide, so it gets a
                            // height of 4cm and a width of 2cm. A 600 x 300 px logo gets a width
                            // of 4.5cm and a height of 2.25cm. A square logo takes the width
                            // branch.
                            if (logo.Height > logo.Width)
                            {
                                image.Height = "4cm";
                            }
                            else
                            {
                                image.Width = "4.5cm";
                            }

                            image.LockAspectRatio = true;
                            // Positions the image relative to the header line vertically and the
                            // page margin horizontally. Right alignment is set on the paragraph
                            // only after the image has been added to it.
                            image.RelativeVertical = MigraDoc.DocumentObjectModel.Shapes.RelativeVertical.Line;
                            image.RelativeHorizontal = MigraDoc.DocumentObjectModel.Shapes.RelativeHorizontal.Margin;
                        }
                    }

                    //  Address
                    paragraph.Format.Alignment = MigraDoc.DocumentObjectModel.ParagraphAlignment.Right;
                    // The Address style brings 5cm and 7.5cm tab stops. The field tab stop added
                    // below is also placed on this paragraph.
                    paragraph = section.AddParagraph();
                    paragraph.Style = "Address";
                    paragraph.AddText(model.Institution.Address1 + "\r\n");
                    paragraph.AddText(model.Institution.Address2 + "\r\n");
                    paragraph.AddText(model.Institution.Address3 + "\r\n\r\n");

                    // Measures the four localized field labels in the Normal font (Arial, set in
                    // DefineStyles) on a scratch 2000 x 2000 pt measure context, and keeps the
                    // widest one in millimetres. Adding 2mm places the tab just past the longest
                    // label. For example, labels measuring 8, 11.5, 9 and 7mm put the tab stop at
                    // 13.5mm, so all four values start in the same column whatever the language.
                    var tm = new MigraDoc.DocumentObjectModel.TextMeasurement(XGraphics.CreateMeasureContext(new XSize(2000, 2000), XGraphicsUnit.Point, XPageDirection.Downwards), document.Styles["Normal"].Font.Clone());
                    var fieldTitleWidth = (new string[]{Localization.Get("WebShort"), Localization.Get("EMailShort"), Localization.Get("PhoneShort"), Localization.Get("FaxShort")}).Select(e => tm.MeasureString(e, MigraDoc.DocumentObjectModel.UnitType.Millimeter).Width).Max();
                    fieldTitleWidth+= 2;

                    //  Set tab stop
                    paragraph.Format.AddTabStop(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(fieldTitleWidth), MigraDoc.DocumentObjectModel.TabAlignment.Left);


                    // Web
                    if(model.Institution.Web.Trim() != "")
                        paragraph.AddText(string.Format("{0}:\t{1}\r\n", Localization.Get("WebShort"), model.Institution.Web));
                    else
                        paragraph.AddText(string.Format("{0}:\r\n", Localization.Get("WebShort")));


                    //  E-mail
                    if (model.Institution.Email.Trim() != "")
                        paragraph.AddText(string.Format("{0}:\t{1}\r\n", Localization.Get("EMailShort"), model.Institution.Email));
                    else
                        paragraph.AddText(string.Format("{0}:\r\n", Localization.Get("EMailShort")));

                    //  Phone
                    if (model.Institution.Phone.Trim() != "")
                        paragraph.AddText(string.Format("{0}:\t{1}\r\n", Localization.Get("PhoneShort"), model.Institution.Phone));
                    else
                        paragraph.AddText(string.Format("{0}:\r\n", Localization.Get("PhoneShort")));

                    //  Fax
                    if (model.Institution.Fax.Trim() != "")
                        paragraph.AddText(string.Format("{0}:\t{1}\r\n", Localization.Get("FaxShort"), model.Institution.Fax));
                    else
                        paragraph.AddText(string.Format("{0}:\r\n", Localization.Get("FaxShort")));
                    
                }
                else
                {
                    // With no institution block, the empty paragraph below is the section's first
                    // body element, and the larger top margin takes the place of the header.
                    document.DefaultPageSetup.TopMargin = 122;

                    paragraph = section.AddParagraph();
                }


                //  Patient details
                paragraph = section.AddParagraph(Localization.Get("PatientDetails"), "Heading2");
                // The 20pt space before and the underline set here are added on top of the
                // Heading2 style. The same pattern is used for the results heading further down.
                paragraph.Format.SpaceBefore = "20pt";
                paragraph.Format.Font.Underline = MigraDoc.DocumentObjectModel.Underline.Single;

                //  Patient details table
                paragraph = section.AddParagraph();
                // PatientDetails has a right-aligned tab stop at 12.5cm and a left-aligned one at
                // 13cm. In each line, the first tab right-aligns the label so it ends at 12.5cm,
                // and the second starts the value at 13cm. The patient text stays on the left.
                // Date and time both use the current culture's short patterns.
                paragraph.Style = "PatientDetails";
                paragraph.AddText(string.Format("{0} {1}\t{2}:\t{3}\r\n", // Patient's name and measurement date
                                                model.Patient.FirstName, 
                                                model.Patient.LastName, 
                                                Localization.Get("Date"), 
                                                model.Measurement.Timestamp.ToString(System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern)));
                paragraph.AddText(string.Format("{0}\t{1}:\t{2}\r\n",   // Address 1 and measurement time
                                                model.Patient.Address1, 
                                                Localization.Get("Time"),
                                                model.Measurement.Timestamp.ToShortTimeString()));
                paragraph.AddText(string.Format("{0} {1}\t{2}:\t{3}\r\n", // Address 2 and 3 and measurement device
                                                model.Patient.Address2, 
                                                model.Patient.Address3, 
                                                Localization.Get("MeasurementDevice"),
                                                "GARRIDOR ABPI MD"));

                //   added as a workaround to force correct paragraph height in the header
                paragraph = section.AddParagraph("\t\t");
                // The negative space before pulls this tab-only line up by 20pt, into the block
                // above it.
                paragraph.Style = "PatientDetails";
                paragraph.Format.SpaceBefore = "-20pt";

                // Measuremetns Result 
                paragraph = section.AddParagraph(Localization.Get("MeasurementResults"), "Heading2");
                paragraph.Format.SpaceBefore = "20pt";
                paragraph.Format.Font.Underline = MigraDoc.DocumentObjectModel.Underline.Single;

                // Three equal frames fill the usable width, with 5pt gaps between them. For
                // example, a usable width of 460pt gives textFrameWidth = (460 - 10) / 3 = 150pt.
                // The frames then start at 0, 155 and 310pt, and the last one ends at 460pt.
                int tabSpace = 5;
                float textFrameWidth = (pageWith - tabSpace * 2) / 3;

                // The title is upper-cased after formatting. Its two tab stops sit at the left
                // edges of the second and third frames, so each site name stands above its own
                // frame.
                paragraph = section.AddParagraph(string.Format("{0}\t{1}\t{2}",
                                                               Localization.Get("Arm"),
                                                               Localization.Get("LeftAnkle"),
                                                               Localization.Get("RightAnkle")).ToUpper(), "ChartsTitle");
                paragraph.Format.AddTabStop(textFrameWidth + tabSpace, MigraDoc.DocumentObjectModel.TabAlignment.Left);
                paragraph.Format.AddTabStop(2*(textFrameWidth+tabSpace), MigraDoc.DocumentObjectModel.TabAlignment.Left);

                // This is the template frame. frame2 and frame3 are cloned from it, so anything
                // set on it before the clones are made is shared by all three. The 0.2pt line
                // draws its border.
                MigraDoc.DocumentObjectModel.Shapes.TextFrame frame = section.AddTextFrame();
                frame.LineFormat.Width = 0.2;

                frame.Width = textFrameWidth;

                frame.WrapFormat.DistanceBottom = "10pt";
                // 40pt holds just the three pressure lines. 160pt adds the 120pt inner frame that
                // holds the chart image.
                frame.Height = model.Measurement.DisplayNoCharts ? "40pt" : "160pt";
                // Through wrapping keeps later content from being pushed aside by this frame,
                // which lets the cloned frames sit beside it on the same line. Only frame3 is
                // later switched to TopBottom.
                frame.WrapFormat.Style = MigraDoc.DocumentObjectModel.Shapes.WrapStyle.Through;
                
                // Draw inside frame
                MigraDoc.DocumentObjectModel.Shapes.TextFrame insideFrame = frame.Elements.AddTextFrame();
                // Placed before the subtitle paragraph, so the chart sits above the pressure
                // values. With no charts its height is 0pt.
                insideFrame.Height = model.Measurement.DisplayNoCharts ? "0pt" : "120pt";
                insideFrame.Width = textFrameWidth;
                insideFrame.Tag = "insideFrame";
                // Draw graph title
                MigraDoc.DocumentObjectModel.Paragraph chartSubTitlePar = frame.AddParagraph("kemo");
                // The Tag lets the loop below find this paragraph, and the copy in each clone,
                // inside a frame's Elements. The placeholder text is cleared right after, so the
                // paragraph starts empty but keeps its style, its 0.2pt top border and its 5pt
                // indent.
                chartSubTitlePar.Tag = "chartSubtitle";
                chartSubTitlePar.Style = "GraphSubtitle";
                chartSubTitlePar.Format.Borders.Top.Width = 0.2;
                chartSubTitlePar.Format.Borders.DistanceFromLeft = 5;
                chartSubTitlePar.Format.LeftIndent = 5;
                chartSubTitlePar.Elements.Clear();

                // Cloned after the inner frame and the subtitle paragraph exist, so each clone
                // carries both. Only the Left offset differs, and it matches the tab stops of the
                // titles line.
                MigraDoc.DocumentObjectModel.Shapes.TextFrame frame2 = frame.Clone();
                frame2.Left = textFrameWidth + tabSpace;
                MigraDoc.DocumentObjectModel.Shapes.TextFrame frame3 = frame.Clone();
                frame3.Left = 2*(textFrameWidth + tabSpace);

                MigraDoc.DocumentObjectModel.Shapes.TextFrame[] frames = {frame, frame2, frame3};

                // Index 0, 1 and 2 stand for arm, left ankle and right ankle. That order is used
                // both for the error code chosen here and for the index into the pressure and
                // chart arrays of the measurement. errorScenario keeps 0 only if the switch
                // matches no case, which cannot happen for these three indices.
                for (var i = 0; i < 3; i++)
                {
                    int errorScenario = 0;
                    switch (i)
                    {
                        case 0: errorScenario = model.MeasurementData.MeasurementErrors.BrachialError;
                            break;
                        case 1: errorScenario = model.MeasurementData.MeasurementErrors.LeftAnkleError;
                            break;
                        case 2: errorScenario = model.MeasurementData.MeasurementErrors.RightAnkleError;
                            break;

                    }


                    // The paragraph is looked up again in each frame rather than reusing
                    // chartSubTitlePar, which refers only to the first frame's paragraph. The
                    // label ends in a tab, so the bold value lines up at the 3cm tab stop of the
                    // GraphSubtitle style.
                    MigraDoc.DocumentObjectModel.Paragraph subtitle = frames[i].Elements.Cast<MigraDoc.DocumentObjectModel.DocumentObject>().FirstOrDefault(e => e is MigraDoc.DocumentObjectModel.Paragraph && (string)e.Tag == "chartSubtitle") as MigraDoc.DocumentObjectModel.Paragraph;
                    subtitle.AddText(string.Format("{0}\t", Localization.Get("SystolicPressure")));
                    // The converter receives the site's value, that site's error code and a format
                    // parameter. Its result is cast straight to string. The same call pattern is
                    // repeated for the diastolic and mean pressures.
                    var textPressureValue = new IfMeasurementErrorConverter().Convert(new object[] {model.Measurement.SysPressureMeasurement[i], errorScenario}, typeof (string), "{0} mmHg/Systolic", System.Globalization.CultureInfo.CurrentCulture);
                    subtitle.AddFormattedText((string) textPressureValue, MigraDoc.DocumentObjectModel.TextFormat.Bold);
                    subtitle.AddLineBreak();
                    subtitle.AddText(string.Format("{0}\t", Localization.Get("DiastolicPressure")));
                    textPressureValue = new IfMeasurementErrorConverter().Convert(new object[] {model.Measurement.DiaPressureMeasurement[i], errorScenario}, typeof (string), "{0} mmHg/Diastolic", System.Globalization.CultureInfo.CurrentCulture);
                    subtitle.AddFormattedText((string)textPressureValue, MigraDoc.DocumentObjectModel.TextFormat.Bold);
                    subtitle.AddLineBreak();
                    subtitle.AddText(string.Format("{0}\t", Localization.Get("MeanPressure")));
                    textPressureValue = new IfMeasurementErrorConverter().Convert(new object[] {model.Measurement.MeanPressureMeasurement[i], errorScenario}, typeof (string), "{0} mmHg/Mean", System.Globalization.CultureInfo.CurrentCulture);
                    subtitle.AddFormattedText((string)textPressureValue, MigraDoc.DocumentObjectModel.TextFormat.Bold);
                    if (!model.Measurement.DisplayNoCharts)
                    {
                        // Finds the tagged inner frame in the current frame and places that site's
                        // chart file in it. The image height is the frame width minus 30pt; for a
                        // 150pt frame this gives a 150 x 120pt image, which matches the 120pt
                        // inner frame.
                        MigraDoc.DocumentObjectModel.Shapes.Image chartImageMigraDoc = (frames[i].Elements.Cast<MigraDoc.DocumentObjectModel.DocumentObject>().FirstOrDefault(e => e is MigraDoc.DocumentObjectModel.Shapes.TextFrame && (string)e.Tag == "insideFrame") as MigraDoc.DocumentObjectModel.Shapes.TextFrame).AddImage(ImageSource.FromFile(model.Measurement.ChartImages[i]));
                        chartImageMigraDoc.Width = textFrameWidth;
                        chartImageMigraDoc.Height = textFrameWidth - 30;
                    }
                }

                //  Reset Frame's Wrapping style as given by MigraDoc Clone method and restore it.
                section.Add(frame2);
                // The clones are added to the section only after they have been filled; frame
                // itself was already placed by AddTextFrame. Setting TopBottom on the last frame
                // makes the content that follows start below the row of three frames.
                section.Add(frame3);
                frame3.WrapFormat.Style = MigraDoc.DocumentObjectModel.Shapes.WrapStyle.TopBottom;

                // Shared by the ABPI cells, the error text and the reference scale in the footer.
                // The shading of each result cell is kept in step with the matching band of the
                // scale.
                MigraDoc.DocumentObjectModel.Color redColour = new MigraDoc.DocumentObjectModel.Color(153, 234, 32, 47);
                MigraDoc.DocumentObjectModel.Color yellowColour = new MigraDoc.DocumentObjectModel.Color(153, 254, 219, 16);
                MigraDoc.DocumentObjectModel.Color greenColours = new MigraDoc.DocumentObjectModel.Color(153, 139, 171, 66);

                //  Measurement errors
                if ((model.MeasurementData.MeasurementErrors.BrachialError | model.MeasurementData.MeasurementErrors.LeftAnkleError | model.MeasurementData.MeasurementErrors.RightAnkleError) != 0)
                {
                    // Added only when at least one of the three sites reports an error, so an
                    // error-free report has no empty red line.
                    paragraph = section.AddParagraph(GetErrorDescription(model.MeasurementData.MeasurementErrors));
                    paragraph.Format.Font.Color = redColour;
                }

                // The four columns take 35, 25, 25 and 15 percent of the usable width, adding up
                // to the full width. Column 3 is left-aligned and holds the ABPI values; the other
                // three are centered.
                MigraDoc.DocumentObjectModel.Tables.Table table = section.AddTable();
                table.Format.Font.Size = 9;

                table.Rows.LeftIndent = new MigraDoc.DocumentObjectModel.Unit(0.0);
                table.AddColumn(pageWith * 0.35).Format.Alignment = MigraDoc.DocumentObjectModel.ParagraphAlignment.Center;
                table.AddColumn(pageWith * 0.25).Format.Alignment = MigraDoc.DocumentObjectModel.ParagraphAlignment.Center;
                table.AddColumn(pageWith * 0.25).Format.Alignment = MigraDoc.DocumentObjectModel.ParagraphAlignment.Center;
                table.AddColumn(pageWith * 0.15).Format.Alignment = MigraDoc.DocumentObjectModel.ParagraphAlignment.Left;

                table.Borders.BordersCleared = true;

                // First row: titles for brachial pressure and heart rate, then the left ABPI title
                // in cell 2 and its value in cell 3. The second row holds the two values under
                // those titles plus the right ABPI title and value, so each ABPI pair shares a
                // row.
                MigraDoc.DocumentObjectModel.Tables.Row row = table.AddRow();
                row.VerticalAlignment = MigraDoc.DocumentObjectModel.Tables.VerticalAlignment.Center;
                row.TopPadding = 0;
                row.BottomPadding = 0;
                row.Cells[0].AddParagraph(Localization.Get("BrachialPressure"));
                row.Cells[0].Style = "ResultTitleABI";
                row.Cells[1].AddParagraph(Localization.Get("HeartRate"));
                row.Cells[1].Style = "ResultTitleABI";
                row.Cells[2].AddParagraph(Localization.Get("LeftAbpi"));
                row.Cells[2].Style = "ResultTitleABI";

                var ABPIvalue = 0.0;
                // The ABPI arrives as a string and is parsed with the invariant culture, so it
                // must use a period as the decimal separator whatever the user's locale.
                ABPIvalue = Convert.ToDouble(model.Measurement.LeftABPI, System.Globalization.CultureInfo.InvariantCulture);

                // Red if the value is above 1.4, or at or below 0.9 but not zero, or if the arm or
                // left ankle has an error. Green from 1.0 to 1.4 inclusive. Yellow strictly
                // between 0.9 and 1.0. Examples: 1.45 is red, 1.2 green, 0.95 yellow, 0.85 red. A
                // value of exactly 0 with no errors leaves both cells unshaded. Both the title
                // cell and the value cell get the colour.
                if ((ABPIvalue > 1.4 || ABPIvalue <= 0.9) && (ABPIvalue != 0.0) ||
                    (model.MeasurementData.MeasurementErrors.LeftAnkleError | model.MeasurementData.MeasurementErrors.BrachialError) != 0)
                {
                    row.Cells[2].Shading.Color = redColour;
                    row.Cells[3].Shading.Color = redColour;
                }
                else if (ABPIvalue >= 1 && ABPIvalue <= 1.4)
                {
                    row.Cells[2].Shading.Color = greenColours;
                    row.Cells[3].Shading.Color = greenColours;
                }
                else if (ABPIvalue > 0.9 && ABPIvalue < 1)
                {
                    row.Cells[2].Shading.Color = yellowColour;
                    row.Cells[3].Shading.Color = yellowColour;
                }

                // The value is passed together with the error codes of the arm and the left ankle.
                // As a composite format, {0,-4:F2} means two decimals, left-aligned in at least
                // four characters, so 0.9 would read 0.90.
                string abpiMeasurement = (string)new ABPIMeasurementErrorConverter().Convert(new object[]{double.Parse(model.Measurement.LeftABPI, System.Globalization.CultureInfo.InvariantCulture), model.MeasurementData.MeasurementErrors.BrachialError, model.MeasurementData.MeasurementErrors.LeftAnkleError}, typeof(string), "{0,-4:F2}", System.Globalization.CultureInfo.CurrentCulture);

                row.Cells[3].AddParagraph(abpiMeasurement);
                row.Cells[3].Style = "ResultDataABI";

                // The heart rate goes into the table as plain text, without the error converter
                // that the single-arm layout uses for it.
                row = table.AddRow();
                row.VerticalAlignment = MigraDoc.DocumentObjectModel.Tables.VerticalAlignment.Center;
                row.TopPadding = 0;
                row.BottomPadding = 0;
                row.Cells[0].AddParagraph(model.Measurement.BracialPressure);
                row.Cells[0].Style = "ResultDataABI";
                row.Cells[1].AddParagraph(model.Measurement.HeartRate);
                row.Cells[1].Style = "ResultDataABI";
                row.Cells[2].AddParagraph(Localization.Get("RightAbpi"));
                row.Cells[2].Style = "ResultTitleABI";
                // The same parse and colour rules as the left ABPI, but using the right ankle's
                // error code together with the arm's.
                ABPIvalue = Convert.ToDouble(model.Measurement.RightABPI, System.Globalization.CultureInfo.InvariantCulture);

                abpiMeasurement = (string)new ABPIMeasurementErrorConverter().Convert(new object[]{double.Parse(model.Measurement.RightABPI, System.Globalization.CultureInfo.InvariantCulture), model.MeasurementData.MeasurementErrors.BrachialError, model.MeasurementData.MeasurementErrors.RightAnkleError}, typeof(string), "{0,-4:F2}", System.Globalization.CultureInfo.CurrentCulture);

                if ((ABPIvalue > 1.4 || ABPIvalue <= 0.9) && (ABPIvalue != 0.0) ||
                    (model.MeasurementData.MeasurementErrors.RightAnkleError | model.MeasurementData.MeasurementErrors.BrachialError) != 0)
                {
                    row.Cells[2].Shading.Color = redColour;
                    row.Cells[3].Shading.Color = redColour;
                }
                else if (ABPIvalue >= 1 && ABPIvalue <= 1.4)
                {
                    row.Cells[2].Shading.Color = greenColours;
                    row.Cells[3].Shading.Color = greenColours;
                }
                else if (ABPIvalue > 0.9 && ABPIvalue < 1)
                {
                    row.Cells[2].Shading.Color = yellowColour;
                    row.Cells[3].Shading.Color = yellowColour;
                }
                row.Cells[3].AddParagraph(abpiMeasurement);
                row.Cells[3].Style = "ResultDataABI";

                // PWV Measurements

                MigraDoc.DocumentObjectModel.Tables.Table table2 = section.AddTable();
                // The left column gets the description and the right column the PWV box. The right
                // column's 175pt is subtracted from the usable width along with 5pt more.
                table2.AddColumn().Width = pageWith - 180;
                table2.AddColumn().Width = 175;

                MigraDoc.DocumentObjectModel.Tables.Row row2 = table2.AddRow();

                // A bordered 180 x 75pt frame placed in the right cell, with inner margins of 10pt
                // left, 5pt right and 5pt top. TopBottom wrapping keeps content from flowing
                // beside it.
                MigraDoc.DocumentObjectModel.Shapes.TextFrame textFrame = row2.Cells[1].AddTextFrame();
                textFrame.MarginLeft = 10;
                textFrame.MarginRight = 5;
                textFrame.MarginTop= 5;
                textFrame.Width = 180;
                textFrame.Height = 75;
                
                
                
                textFrame.WrapFormat.Style = MigraDoc.DocumentObjectModel.Shapes.WrapStyle.TopBottom;
                
                // 100pt label column and 70pt value column. The first row holds baPWV and the
                // second the estimated cfPWV.
                MigraDoc.DocumentObjectModel.Tables.Table table3 = textFrame.AddTable();
                table3.AddColumn().Width = 100;
                table3.AddColumn().Width = 70;


                
                MigraDoc.DocumentObjectModel.Tables.Row row3 = table3.AddRow();
                
                textFrame.LineFormat.Color = MigraDoc.DocumentObjectModel.Colors.Black;
                textFrame.LineFormat.Width = 0.2;

                //  PWV Title

                paragraph = row3.Cells[0].AddParagraph(Localization.Get("PWVbaPWV"));
                // Spacing is set to zero so the two rows fit inside the 75pt frame. Row padding is
                // set to 3pt further down.
                paragraph.Style = "ResultTitle";

                paragraph.Format.SpaceBefore = 0;
                paragraph.Format.SpaceAfter = 0;
                
                // Null and 0.0 both print as N/A. Any other value gets two decimals in the current
                // culture, so 7.456 prints as 7.46 where the decimal separator is a period.
                string textPWV = "";
                if (model.baPWV == null || model.baPWV == 0.0)
                    textPWV = "N/A";
                else
                    textPWV = string.Format("{0}", model.baPWV?.ToString("F2"));

                //  PWV Value
                paragraph = row3.Cells[1].AddParagraph(textPWV);
                // The ResultData style makes the value bold and 22pt. It is right-aligned and
                // bottom-aligned in its cell, so it sits level with the bottom of the label.
                paragraph.Style = "ResultData";
                paragraph.Format.SpaceBefore = 0;
                paragraph.Format.SpaceAfter = 0;
                paragraph.Format.Alignment = MigraDoc.DocumentObjectModel.ParagraphAlignment.Right;
                row3.Cells[1].VerticalAlignment = MigraDoc.DocumentObjectModel.Tables.VerticalAlignment.Bottom;

                row3.TopPadding = 3;
                row3.BottomPadding = 3;

                // The cfPWV value paragraph is created here but only filled further down, after
                // the border setup for the ABPI table.
                MigraDoc.DocumentObjectModel.Tables.Row row4 = table3.AddRow();

                //  PWV Title
                paragraph = row4.Cells[0].AddParagraph();
                paragraph.AddText(Localization.Get("PWVEstimatedcfPWV"));
                paragraph.Style = "ResultTitle";
                paragraph.Format.SpaceBefore = 0;
                paragraph.Format.SpaceAfter = 0;
                row4.Cells[0].VerticalAlignment = MigraDoc.DocumentObjectModel.Tables.VerticalAlignment.Bottom;

                //  PWV Value
                paragraph = row4.Cells[1].AddParagraph();

                // Same rule as baPWV: null or 0.0 gives N/A, anything else two decimals in the
                // current culture.
                if (model.cfPWV == null || model.cfPWV == 0.0)
                    textPWV = "N/A";
                else
                    textPWV = string.Format("{0}", model.cfPWV?.ToString("F2"));

                // These borders apply to the ABPI table, not to the PWV box. The table-wide
                // borders are made transparent with zero width. Then the top of row 0, the bottom
                // of row 1, the left of column 0 and the right of column 3 get a 0.2pt black line,
                // which draws one rectangle around both rows without any inner lines. Clone is
                // called for each edge so no two edges share one Border object.
                MigraDoc.DocumentObjectModel.Border border = new MigraDoc.DocumentObjectModel.Border { Color = new MigraDoc.DocumentObjectModel.Color(0, 0, 0), Width = 0.2 };
                MigraDoc.DocumentObjectModel.Border border2 = new MigraDoc.DocumentObjectModel.Border { Color = new MigraDoc.DocumentObjectModel.Color(0, 0, 0, 0), Width = 0 };
                table.Borders.Left = border2.Clone();
                table.Borders.Right = border2.Clone();
                table.Borders.Top = border2.Clone();
                table.Borders.Bottom = border2.Clone();

                table.Rows[0].Borders.Top = border.Clone();
                table.Rows[1].Borders.Bottom = border.Clone();
                table.Rows[0].Cells[0].Borders.Left = border.Clone();
                table.Rows[1].Cells[0].Borders.Left = border.Clone();
                table.Rows[0].Cells[3].Borders.Right = border.Clone();
                table.Rows[1].Cells[3].Borders.Right = border.Clone();

                // Unlike the baPWV value, this one gets 5pt of space before it.
                paragraph.AddText(textPWV);
                paragraph.Style = "ResultData";
                paragraph.Format.SpaceBefore = 5;
                paragraph.Format.SpaceAfter = 0;
                paragraph.Format.Alignment = MigraDoc.DocumentObjectModel.ParagraphAlignment.Right;
                row4.Cells[1].VerticalAlignment = MigraDoc.DocumentObjectModel.Tables.VerticalAlignment.Bottom;


                // Placed in the left cell of the two-column table, so the description runs beside
                // the PWV box rather than below it.
                paragraph = row2.Cells[0].AddParagraph(Localization.Get("ResultsDescription"));
                paragraph.Style = "Heading2";
                paragraph.Format.Font.Underline = MigraDoc.DocumentObjectModel.Underline.Single;
                // Borders.Distance and the 10pt side indents give the text a 10pt inset from the
                // cell edges.
                paragraph = row2.Cells[0].AddParagraph(model.Description.Replace("\n", "\n"));
                paragraph.Format.Borders.Distance = "10pt";
                paragraph.Format.LeftIndent = "10pt";
                paragraph.Format.RightIndent = "10pt";



                //  Footer
                MigraDoc.DocumentObjectModel.Shapes.TextFrame footer = section.Footers.Primary.AddTextFrame();
                // Putting the footer content in a text frame as wide as the usable width lets the
                // reference table and the notes below it take the full width.
                footer.Width = pageWith;

                // The label and the physician's name are separated by a tab, and the paragraph
                // gets 10pt of space after it.
                paragraph = footer.AddParagraph(Localization.Get("Physician") + ":\t" + model.Physician);
                paragraph.Format.SpaceAfter = 10;

                //  Print scale
                if (model.Institution.PrintReferenceScale)
                {
                    // Built only when the institution asks for a reference scale. The footer then
                    // also needs more space, so FooterDistance is 2.5cm when the institution
                    // header is printed and 4.5cm when it is not, with a 1cm bottom margin in both
                    // cases.
                    MigraDoc.DocumentObjectModel.Tables.Table scaleTable = footer.AddTable();
                    scaleTable.Format.Font.Size = 9;

                    section.PageSetup.FooterDistance = model.Institution.PrintDetails ? "2.5cm" : "4.5cm";
                    section.PageSetup.BottomMargin = "1cm";
                    
                    // Five equal columns. Each band below is shaded with the same colour that the
                    // ABPI cells get for values in that range.
                    scaleTable.AddColumn(pageWith / 5).Format.Alignment = MigraDoc.DocumentObjectModel.ParagraphAlignment.Center;
                    scaleTable.AddColumn(pageWith / 5).Format.Alignment = MigraDoc.DocumentObjectModel.ParagraphAlignment.Center;
                    scaleTable.AddColumn(pageWith / 5).Format.Alignment = MigraDoc.DocumentObjectModel.ParagraphAlignment.Center;
                    scaleTable.AddColumn(pageWith / 5).Format.Alignment = MigraDoc.DocumentObjectModel.ParagraphAlignment.Center;
					scaleTable.AddColumn(pageWith / 5).Format.Alignment = MigraDoc.DocumentObjectModel.ParagraphAlignment.Center;
					
                    scaleTable.Format.SpaceBefore = 2;
                    scaleTable.Format.SpaceAfter = 2;
                    scaleTable.Borders.Color = MigraDoc.DocumentObjectModel.Colors.White;
					
					MigraDoc.DocumentObjectModel.Tables.Row row5 = scaleTable.AddRow();
					
                    // The bands match the ABPI colour rules: above 1.40 red, 1.00 to 1.40 green,
                    // 0.91 to 0.99 yellow, and 0.90 or below red, split into two bands at 0.51.
                    row5.Cells[0].AddParagraph("> 1.40");
                    row5.Cells[0].Shading.Color = redColour;
                    row5.Cells[1].AddParagraph("1.40 - 1.00");
                    row5.Cells[1].Shading.Color = greenColours;
                    row5.Cells[2].AddParagraph("0.99 - 0.91");
                    row5.Cells[2].Shading.Color = yellowColour;
                    row5.Cells[3].AddParagraph("0.90 - 0.51");
                    row5.Cells[3].Shading.Color = redColour;
                    row5.Cells[4].AddParagraph("< 0.51");
                    row5.Cells[4].Shading.Color = redColour;
                    // The second row holds a localized name for each band, with the same shading
                    // as the band above it.
                    MigraDoc.DocumentObjectModel.Tables.Row row6 = scaleTable.AddRow();
                    row6.Cells[0].AddParagraph(Localization.Get("NonCompressible"));
                    row6.Cells[0].Shading.Color = redColour;
					row6.Cells[1].AddParagraph(Localization.Get("Normal"));
                    row6.Cells[1].Shading.Color = greenColours;
                    row6.Cells[2].AddParagraph(Localization.Get("Borderline"));
                    row6.Cells[2].Shading.Color = yellowColour;
                    row6.Cells[3].AddParagraph(Localization.Get("Abnormal"));
                    row6.Cells[3].Shading.Color = redColour;
					row6.Cells[4].AddParagraph(Localization.Get("Severe"));
                    row6.Cells[4].Shading.Color = redColour;
					
					paragraph = footer.AddParagraph("Tendera er al.: ESC Guidelines on the diagnosis and treatment of peripheral artery diseases, EHJ 2011;32:2851–906");
                    paragraph.Format.Font.Size = 8;
                    paragraph.Format.SpaceAfter = 10;
                }

                // Its space after is 0pt when the institution header is printed and 60pt when it
                // is not. Together with the footer distance, this sets the footer's vertical
                // position for each case.
                paragraph = footer.AddParagraph(Localization.Get("HandoutFootnote"));
                paragraph.Format.SpaceAfter = model.Institution.PrintDetails ? "0pt" : "60pt";
                paragraph.Format.Font.Size = 9;
                return document;
                
            }
            else
            {
                // Single-arm layout. It repeats the header, patient and description parts of the
                // three-site layout, but has one full-width chart, no ABPI table, no PWV box and
                // no reference scale.
                var brachialModel = (DocumentBrachialViewModel)model;
                //  Create a MigraDoc document
                MigraDoc.DocumentObjectModel.Document document = new MigraDoc.DocumentObjectModel.Document();

                //  Define styles
                DefineStyles(document);

                
                //  Create a section
                MigraDoc.DocumentObjectModel.Section section = document.AddSection();

                //  We want the document to be printed on the whole page withou
                //  having headers or footers. We need to calculate available page width
                //  for proper element sizing.
                float pageWith = document.DefaultPageSetup.PageWidth - document.DefaultPageSetup.LeftMargin - document.DefaultPageSetup.RightMargin;

                // pageWith and the paragraph variable play the same roles here as in the
                // three-site branch.
                MigraDoc.DocumentObjectModel.Paragraph paragraph;
                
                //  Institution details header
                if (brachialModel.Institution.PrintDetails)
                {
                    // Same header as the three-site branch, except that the four contact lines
                    // below always get a tab and a value, even when a field is empty.
                    document.DefaultPageSetup.TopMargin = 40;

                    //  Institution title
                    paragraph = section.AddParagraph(brachialModel.Institution.Title, "Heading1");

                    //  Table with logo and address
                    paragraph = section.Headers.Primary.AddParagraph();
                    paragraph.Format.SpaceBefore = "40pt";

                    //  Logo
                    if (File.Exists(model.Institution.Logo) && model.Institution.Logo != "SampleImages\\yourLogo.jpg")
                    {
                        // Same logo sizing as the other branch: portrait logos get a 4cm height,
                        // all others a 4.5cm width, and the aspect ratio is kept.
                        using (System.Drawing.Image logo = System.Drawing.Image.FromFile(model.Institution.Logo))
                        {
                            MigraDoc.DocumentObjectModel.Shapes.Image image = paragraph.AddImage(ImageSource.FromFile(model.Institution.Logo));
                            if (logo.Height > logo.Width)
                            {
                                image.Height = "4cm";
                            }
                            else
                            {
                                image.Width = "4.5cm";
                            }

                            image.LockAspectRatio = true;
                            image.RelativeVertical = MigraDoc.DocumentObjectModel.Shapes.RelativeVertical.Line;
                            image.RelativeHorizontal = MigraDoc.DocumentObjectModel.Shapes.RelativeHorizontal.Margin;
                        }
                    }
                    
                    //  Address
                    paragraph.Format.Alignment = MigraDoc.DocumentObjectModel.ParagraphAlignment.Right;
                    paragraph = section.AddParagraph();
                    paragraph.Style = "Address";
                    paragraph.AddText(brachialModel.Institution.Address1 + "\r\n");
                    paragraph.AddText(brachialModel.Institution.Address2 + "\r\n");
                    paragraph.AddText(brachialModel.Institution.Address3 + "\r\n\r\n");
                    
                    // The widest of the four localized labels plus 2mm sets the tab stop, as in
                    // the three-site branch.
                    var tm = new MigraDoc.DocumentObjectModel.TextMeasurement(XGraphics.CreateMeasureContext(new XSize(2000, 2000), XGraphicsUnit.Point, XPageDirection.Downwards), document.Styles["Normal"].Font.Clone());
                    var fieldTitleWidth = (new string[] { Localization.Get("WebShort"), Localization.Get("EMailShort"), Localization.Get("PhoneShort"), Localization.Get("FaxShort" )}).Select(e=> tm.MeasureString(e, MigraDoc.DocumentObjectModel.UnitType.Millimeter).Width).Max();
                    fieldTitleWidth += 2;

                    //  Set tab stop
                    paragraph.Format.AddTabStop(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(fieldTitleWidth), MigraDoc.DocumentObjectModel.TabAlignment.Left);


                    // Web
                    paragraph.AddText(string.Format("{0}:\t{1}\r\n", Localization.Get("WebShort"), brachialModel.Institution.Web));

                    //  E-mail
                    paragraph.AddText(string.Format("{0}:\t{1}\r\n", Localization.Get("EMailShort"), brachialModel.Institution.Email));

                    //  Phone
                    paragraph.AddText(string.Format("{0}:\t{1}\r\n", Localization.Get("PhoneShort"), brachialModel.Institution.Phone));

                    //  Fax
                    paragraph.AddText(string.Format("{0}:\t{1}\r\n", Localization.Get("FaxShort"), brachialModel.Institution.Fax));
                }
                else
                {
                    // With no institution header, the larger top margin leaves the top of the page
                    // blank.
                    document.DefaultPageSetup.TopMargin = 122;

                    paragraph = section.AddParagraph();
                }

                
                //  Patient details
                paragraph = section.AddParagraph(Localization.Get("PatientDetails"), "Heading2");
                // The patient block below has the same layout as the three-site branch: the
                // PatientDetails tab stops right-align each label at 12.5cm and start its value at
                // 13cm.
                paragraph.Format.SpaceBefore = "20pt";
                paragraph.Format.Font.Underline = MigraDoc.DocumentObjectModel.Underline.Single;

                //  Patient details table
                paragraph = section.AddParagraph();
                paragraph.Style = "PatientDetails";
                paragraph.AddText(string.Format("{0} {1}\t{2}:\t{3}\r\n", // Patient's name and measurement date
                                                brachialModel.Patient.FirstName,
                                                brachialModel.Patient.LastName,
                                                Localization.Get("Date"),
                                                brachialModel.Measurement.Timestamp.ToString(System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern)));
                paragraph.AddText(string.Format("{0}\t{1}:\t{2}\r\n",   // Address 1 and measurement time
                                                brachialModel.Patient.Address1,
                                                Localization.Get("Time"),
                                                brachialModel.Measurement.Timestamp.ToShortTimeString()));
                paragraph.AddText(string.Format("{0} {1}\t{2}:\t{3}\r\n", // Address 2 and 3 and measurement device
                                                brachialModel.Patient.Address2,
                                                brachialModel.Patient.Address3,
                                                Localization.Get("MeasurementDevice"),
                                                "GARRIDOR ABPI MD"));

                //   added as a workaround to force correct paragraph height in the header
                paragraph = section.AddParagraph("\t\t");
                paragraph.Style = "PatientDetails";
                paragraph.Format.SpaceBefore = "-20pt";

                // Measuremetns Result 
                paragraph = section.AddParagraph(Localization.Get("MeasurementResults"), "Heading2");
                paragraph.Format.SpaceBefore = "20pt";
                paragraph.Format.Font.Underline = MigraDoc.DocumentObjectModel.Underline.Single;

                // Half the usable width. The chart is drawn 1.5 times this wide, that is three
                // quarters of the usable width.
                float textFrameWidth = pageWith / 2;

                // Only the arm title is shown, with no tab stops, because there is a single frame.
                paragraph = section.AddParagraph(string.Format("{0}",
                                                               Localization.Get("Arm")).ToUpper(), "ChartsTitle");


                // A single frame spanning the full usable width, with the same 40pt or 160pt
                // height rule as the three-site frames.
                MigraDoc.DocumentObjectModel.Shapes.TextFrame frame = section.AddTextFrame();
                frame.LineFormat.Width = 0.2;

                frame.Width = pageWith;

                frame.WrapFormat.DistanceBottom = "10pt";
                frame.Height = brachialModel.Measurement.DisplayNoCharts ? "40pt" : "160pt";
                // Draw inside frame
                MigraDoc.DocumentObjectModel.Shapes.TextFrame insideFrame = frame.Elements.AddTextFrame();
                // With no charts its height is 0pt; otherwise it holds the chart image above the
                // pressure values.
                insideFrame.Height = brachialModel.Measurement.DisplayNoCharts ? "0pt" : "120pt";
                insideFrame.Width = pageWith;
                insideFrame.Tag = "insideFrame";
                // Draw graph title
                MigraDoc.DocumentObjectModel.Paragraph chartSubTitlePar = frame.AddParagraph("kemo");
                // The Tag and the cleared placeholder match the three-site branch. Here the
                // paragraph is used directly and never looked up by its Tag.
                chartSubTitlePar.Tag = "chartSubtitle";
                chartSubTitlePar.Style = "GraphSubtitle";
                chartSubTitlePar.Format.Borders.Top.Width = 0.2;
                chartSubTitlePar.Format.Borders.DistanceFromLeft = 60;
                chartSubTitlePar.Format.LeftIndent = 60;
                chartSubTitlePar.Elements.Clear();
                // The 3cm tab stop from the GraphSubtitle style is cleared and replaced by a
                // single right-aligned stop at 8cm. The values after each tab therefore end at
                // 8cm, measured from the 60pt left indent set above.
                chartSubTitlePar.Format.TabStops.ClearAll();
                chartSubTitlePar.Format.TabStops.AddTabStop(new MigraDoc.DocumentObjectModel.Unit(8, MigraDoc.DocumentObjectModel.UnitType.Centimeter), MigraDoc.DocumentObjectModel.TabAlignment.Right);

                chartSubTitlePar.AddFormattedText(string.Format("{0}", Localization.Get("SystolicPressure")));
                // The single measurement value, the arm's error code and a format parameter go to
                // the same converter the three-site layout uses. The tab is put in front of the
                // bold result so it jumps to the right-aligned stop.
                var textPressureValue = new IfMeasurementErrorConverter().Convert(new object[] { brachialModel.Measurement.SysPressureMeasurement, brachialModel.MeasurementData.MeasurementErrors.BrachialError }, typeof(string), "{0} mmHg/Systolic", System.Globalization.CultureInfo.CurrentCulture);
                chartSubTitlePar.AddFormattedText("\t"+ (string)textPressureValue, MigraDoc.DocumentObjectModel.TextFormat.Bold);
                chartSubTitlePar.AddLineBreak();
                chartSubTitlePar.AddFormattedText(string.Format("{0}", Localization.Get("DiastolicPressure")));
                textPressureValue = new IfMeasurementErrorConverter().Convert(new object[] { brachialModel.Measurement.DiaPressureMeasurement, brachialModel.MeasurementData.MeasurementErrors.BrachialError }, typeof(string), "{0} mmHg/Diastolic", System.Globalization.CultureInfo.CurrentCulture);
                chartSubTitlePar.AddFormattedText("\t" + (string)textPressureValue, MigraDoc.DocumentObjectModel.TextFormat.Bold);
                chartSubTitlePar.AddLineBreak();
                chartSubTitlePar.AddFormattedText(string.Format("{0}", Localization.Get("MeanPressure")));
                textPressureValue = new IfMeasurementErrorConverter().Convert(new object[] { brachialModel.Measurement.MeanPressureMeasurement, brachialModel.MeasurementData.MeasurementErrors.BrachialError }, typeof(string), "{0} mmHg/Mean", System.Globalization.CultureInfo.CurrentCulture);
                chartSubTitlePar.AddFormattedText("\t" + (string)textPressureValue, MigraDoc.DocumentObjectModel.TextFormat.Bold);
                if (!brachialModel.Measurement.DisplayNoCharts)
                {
                    // The image is centered by hand: Left = (pageWith - 1.5 x textFrameWidth) / 2.
                    // For a usable width of 460pt, the image is 345pt wide and starts at 57.5pt.
                    // Its height is the frame's 160pt minus 40pt, so 120pt.
                    MigraDoc.DocumentObjectModel.Shapes.Image chartImageMigraDoc = insideFrame.AddImage(ImageSource.FromFile(brachialModel.Measurement.ChartImages));
                    chartImageMigraDoc.Width = textFrameWidth * 1.5;
                    chartImageMigraDoc.Left = (pageWith - 1.5 * textFrameWidth) * 0.5;
                    chartImageMigraDoc.Height = frame.Height - 40;
                }

                //  Reset Frame's Wrapping style as given by MigraDoc Clone method and restore it.
                frame.WrapFormat.Style = MigraDoc.DocumentObjectModel.Shapes.WrapStyle.TopBottom;

                // A 90pt bordered box for brachial pressure and heart rate, indented 60pt on the
                // left like the subtitle.
                MigraDoc.DocumentObjectModel.Shapes.TextFrame frame4 = section.AddTextFrame();
                frame4.LineFormat.Width = 0.2;
                frame4.Width = pageWith;
                frame4.MarginLeft = 60;
                frame4.Height = "90pt";

                // The two inner frames split the box in half, the second one starting at half the
                // usable width. Each inner frame holds a ResultTitle label with a ResultData value
                // under it.
                MigraDoc.DocumentObjectModel.Shapes.TextFrame insideFrame1 = frame4.Elements.AddTextFrame();
                insideFrame1.Width = pageWith * 0.5;
                insideFrame1.Height = 0;
                //  Title
                paragraph = insideFrame1.Elements.AddParagraph(Localization.Get("BrachialPressure"), "ResultTitle");
                paragraph = insideFrame1.Elements.AddParagraph(brachialModel.Measurement.BracialPressure, "ResultData");

                MigraDoc.DocumentObjectModel.Shapes.TextFrame insideFrame2 = frame4.Elements.AddTextFrame();
                insideFrame2.Width = pageWith * 0.5;
                insideFrame2.Left = pageWith * 0.5;
                insideFrame2.Height = 0;
                //  Title
                paragraph = insideFrame2.Elements.AddParagraph(Localization.Get("HeartRate"), "ResultTitle");
                // Unlike the three-site table, the heart rate here goes through the error
                // converter, with the arm's error code and a format that right-aligns the value in
                // three characters.
                string textValue = (string)new IfMeasurementErrorConverter().Convert(new object[] { brachialModel.Measurement.HeartRate, brachialModel.MeasurementData.MeasurementErrors.BrachialError }, typeof(string), "{0,3}/HeartRate", System.Globalization.CultureInfo.CurrentCulture);
                paragraph = insideFrame2.Elements.AddParagraph(textValue, "ResultData");

                //  Measurement errors
                if ((brachialModel.MeasurementData.MeasurementErrors.BrachialError | brachialModel.MeasurementData.MeasurementErrors.LeftAnkleError | brachialModel.MeasurementData.MeasurementErrors.RightAnkleError) != 0)
                {
                    // The red colour is defined only here because this branch has no shaded cells.
                    // The empty paragraph before the error text adds a blank line above it.
                    MigraDoc.DocumentObjectModel.Color redColour = new MigraDoc.DocumentObjectModel.Color(153, 234, 32, 47);
                    paragraph = section.AddParagraph();
                    paragraph = section.AddParagraph(GetErrorDescription(brachialModel.MeasurementData.MeasurementErrors));
                    paragraph.Format.Font.Color = redColour;
                }

                // A one-column table as wide as the page holds the description heading and text.
                MigraDoc.DocumentObjectModel.Tables.Table table3 = section.AddTable();
                table3.AddColumn().Width = pageWith;
                MigraDoc.DocumentObjectModel.Tables.Row row = table3.AddRow();
                paragraph = row.Cells[0].AddParagraph(Localization.Get("ResultsDescription"));
                paragraph.Style = "Heading2";
                paragraph.Format.Font.Underline = MigraDoc.DocumentObjectModel.Underline.Single;
                paragraph = row.Cells[0].AddParagraph(model.Description.Replace("\n", "\n"));
                paragraph.Format.Borders.Distance = "10pt";
                paragraph.Format.LeftIndent = "10pt";
                paragraph.Format.RightIndent = "10pt";


                //  Footer
                MigraDoc.DocumentObjectModel.Shapes.TextFrame footer = section.Footers.Primary.AddTextFrame();
                // The footer text frame spans the usable width, as in the three-site branch.
                footer.Width = pageWith;

                paragraph = footer.AddParagraph(Localization.Get("Physician") + ":\t" + brachialModel.Physician);
                paragraph.Format.SpaceAfter = 10;

                // With the institution header printed the footer distance is 0cm, otherwise 2.5cm.
                // This branch has no scale table, so it needs less room than the three-site
                // branch.
                section.PageSetup.FooterDistance = brachialModel.Institution.PrintDetails ? "0cm" : "2.5cm";
                section.PageSetup.BottomMargin = "1cm";
                
                // As in the three-site branch, the footnote's space after is 0pt with the
                // institution header and 60pt without it.
                paragraph = footer.AddParagraph(Localization.Get("HandoutFootnote"));
                paragraph.Format.SpaceAfter = model.Institution.PrintDetails ? "0pt" : "60pt";
                paragraph.Format.Font.Size = 9;





                return document;
            }
        }

        /// <summary>
        /// Renders page 1 of an already built document to a 150 dpi bitmap, for example for an
        /// on-screen preview. The document goes through DDL text into a Windows Forms
        /// DocumentPreview, and that control's renderer lays it out. The caller owns the returned
        /// bitmap and must dispose it; the preview control, the Graphics and the XGraphics are
        /// disposed here.
        /// </summary>
        public static System.Drawing.Image GenerateImage(MigraDoc.DocumentObjectModel.Document doc)
        {
            using (MigraDoc.Rendering.Forms.DocumentPreview docRenderer = new MigraDoc.Rendering.Forms.DocumentPreview())
            {
                docRenderer.Ddl = MigraDoc.DocumentObjectModel.IO.DdlWriter.WriteToString(doc);

                var renderer = docRenderer.Renderer;
                var pageInfo = renderer.FormattedDocument.GetPageInfo(1);
                const int dpi = 150;

                int imageWidth;
                int imageHeight;

                // For landscape pages, width and height are swapped when sizing the bitmap. Each
                // side is its size in inches times 150, truncated to whole pixels. For example, an
                // 8.5 x 11 inch portrait page gives a 1275 x 1650 pixel bitmap.
                if (pageInfo.Orientation == PdfSharp.PageOrientation.Portrait)
                {
                    imageWidth = (int)(pageInfo.Width.Inch * dpi);
                    imageHeight = (int)(pageInfo.Height.Inch * dpi);
                }
                else
                {
                    imageWidth = (int)(pageInfo.Height.Inch * dpi);
                    imageHeight = (int)(pageInfo.Width.Inch * dpi);
                }

                System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(imageWidth, imageHeight, System.Drawing.Imaging.PixelFormat.Format32bppRgb);
                System.Drawing.Graphics gfx = System.Drawing.Graphics.FromImage(bmp);
                // The bitmap is cleared to white first, so areas the page does not paint come out
                // white.
                gfx.Clear(System.Drawing.Color.White);

                // XGraphics works in points, 72 to the inch. Scaling by 150/72, about 2.083, maps
                // one point onto the matching number of pixels at 150 dpi.
                float zoom = dpi / 72f;
                gfx.ScaleTransform(zoom, zoom);

                // The drawing surface is given the page size in points. It is disposed before the
                // underlying Graphics object it wraps.
                XGraphics g = XGraphics.FromGraphics(gfx, new XSize(pageInfo.Width.Point, pageInfo.Height.Point));

                renderer.RenderPage(g, 1);
                g.Dispose();
                gfx.Dispose();

                return bmp;
            }
        }

        /// <summary>
        /// Sets up the shared font and the named styles that both layouts use. This must run before
        /// any paragraph refers to a style by name. Each new style has to be added after the style
        /// it is based on: ResultData after ResultTitle and ResultDataABI after ResultTitleABI.
        /// </summary>
        public static void DefineStyles(MigraDoc.DocumentObjectModel.Document document)
        {
            // Get the predefined style Normal.
            document.Styles[@"Normal"].Font.Name = @"Arial";

            // Heading1 to Heading9 are predefined styles with an outline level. An outline level
            // builds up a hirarchy. If you want to use an outline level you should use
            // Heading1 to Heading9, especially when using TOCs or Bookmarks.
            MigraDoc.DocumentObjectModel.Style style = document.Styles[@"Heading1"];
            // Heading1 starts a new page before each heading. The report uses it only for the
            // institution title.
            style.Font.Name = @"Arial";
            style.Font.Size = 18;
            style.Font.Bold = true;
            style.ParagraphFormat.PageBreakBefore = true;
            style.ParagraphFormat.SpaceAfter = 15;

            // The report's Heading2 is 16pt italic black, with 15pt of space before and 6pt after.
            // Several styles below inherit from it.
            style = document.Styles[@"Heading2"];
            style.Font.Size = 16;
            style.Font.Bold = false;
            style.Font.Italic = true;
            style.Font.Color = MigraDoc.DocumentObjectModel.Colors.Black;
            style.ParagraphFormat.PageBreakBefore = false;
            style.ParagraphFormat.SpaceBefore = 15;
            style.ParagraphFormat.SpaceAfter = 6;

            style = document.Styles[@"Heading3"];
            style.Font.Size = 10;
            style.Font.Bold = true;
            style.Font.Italic = true;
            style.ParagraphFormat.SpaceBefore = 6;
            style.ParagraphFormat.SpaceAfter = 3;

            // Predefined styles Header and Footer are already based on the Normal-Style. We simply make some changes here.
            document.Styles[@"Header"].ParagraphFormat.AddTabStop(@"16cm", MigraDoc.DocumentObjectModel.TabAlignment.Right);
            // The footer style gets a centered tab stop at 8cm and the header style a
            // right-aligned stop at 16cm.
            document.Styles[@"Footer"].ParagraphFormat.AddTabStop(@"8cm", MigraDoc.DocumentObjectModel.TabAlignment.Center);

            // Create a new style called TextBox based on style Normal
            MigraDoc.DocumentObjectModel.Style style3 = document.Styles.AddStyle(@"TextBox", @"Normal");
            // A justified style with a 2.5pt border, 3pt border distance and sky-blue shading.
            style3.ParagraphFormat.Alignment = MigraDoc.DocumentObjectModel.ParagraphAlignment.Justify;
            style3.ParagraphFormat.Borders.Width = "2.5pt";
            style3.ParagraphFormat.Borders.Distance = @"3pt";
            style3.ParagraphFormat.Shading.Color = MigraDoc.DocumentObjectModel.Colors.SkyBlue;

            //  Create a new style called TOC based on style Normal
            MigraDoc.DocumentObjectModel.Style style2 = document.Styles.AddStyle(@"TOC", @"Normal");
            style2.ParagraphFormat.AddTabStop(@"16cm", MigraDoc.DocumentObjectModel.TabAlignment.Right, MigraDoc.DocumentObjectModel.TabLeader.Dots);
            style2.ParagraphFormat.Font.Color = MigraDoc.DocumentObjectModel.Colors.Blue;

            // Address stylein result
            MigraDoc.DocumentObjectModel.Style style1 = document.Styles.AddStyle(@"Address", @"Normal");
            // Left-aligned tab stops at 5cm and 7.5cm. GenerateDocument adds the measured label
            // tab stop on top of these for each address paragraph.
            style1.ParagraphFormat.AddTabStop(@"5cm", MigraDoc.DocumentObjectModel.TabAlignment.Left);
            style1.ParagraphFormat.AddTabStop(@"7.5cm", MigraDoc.DocumentObjectModel.TabAlignment.Left);


            // Create a new style for patient details
            MigraDoc.DocumentObjectModel.Style style4 = document.Styles.AddStyle(@"PatientDetails", @"Normal");
            // The 12.5cm right-aligned stop ends the date, time and device labels, and the 13cm
            // left-aligned stop starts their values, leaving a 0.5cm gap between label and value.
            style4.ParagraphFormat.AddTabStop(@"13cm", MigraDoc.DocumentObjectModel.TabAlignment.Left);
            style4.ParagraphFormat.AddTabStop(@"12.5cm", MigraDoc.DocumentObjectModel.TabAlignment.Right);

            // Create new styles for result titles and values
            MigraDoc.DocumentObjectModel.Style styleResultTitle = document.Styles.AddStyle(@"ResultTitle", @"Heading2");
            // ResultTitle keeps Heading2's 16pt size but drops the italic. ResultData builds on it
            // with bold 22pt, which is used for the large values in the PWV box and in the
            // single-arm result box.
            styleResultTitle.Font.Italic = false;
            MigraDoc.DocumentObjectModel.Style styleResultdata = document.Styles.AddStyle(@"ResultData", @"ResultTitle");
            styleResultdata.Font.Bold = true;
            styleResultdata.Font.Size = 22;

            // The ABI pair inherits from Heading2 but cuts the space before and after to 3pt, so
            // the two table rows stay compact. The data style is bold 22pt like ResultData.
            MigraDoc.DocumentObjectModel.Style styleResulTitleABI = document.Styles.AddStyle(@"ResultTitleABI", @"Heading2");
            styleResulTitleABI.ParagraphFormat.SpaceBefore = 3;
            styleResulTitleABI.ParagraphFormat.SpaceAfter = 3;
            MigraDoc.DocumentObjectModel.Style styleResultdataABI = document.Styles.AddStyle(@"ResultDataABI", @"ResultTitleABI");
            styleResultdataABI.Font.Bold = true;
            styleResultdataABI.Font.Size = 22;

            //  Create a new style called Graph Title based on Normal
            MigraDoc.DocumentObjectModel.Style styleChartsSubTitle = document.Styles.AddStyle(@"GraphSubtitle", @"Normal");
            // 9pt text with a 3cm left tab stop and exact 12pt line spacing, so each pressure line
            // takes the same height whatever its font. The single-arm layout replaces the tab stop
            // on its own paragraph.
            styleChartsSubTitle.Font.Size = 9;
            styleChartsSubTitle.ParagraphFormat.AddTabStop(@"3cm", MigraDoc.DocumentObjectModel.TabAlignment.Left);
            styleChartsSubTitle.ParagraphFormat.LineSpacingRule = MigraDoc.DocumentObjectModel.LineSpacingRule.Exactly;
            styleChartsSubTitle.ParagraphFormat.LineSpacing = 12;

            // 11pt bold, non-italic, with only 2pt of space after it, so the site titles sit close
            // above their frames.
            MigraDoc.DocumentObjectModel.Style styleChartsTitle = document.Styles.AddStyle(@"ChartsTitle", @"Heading2");
            styleChartsTitle.Font.Size = 11;
            styleChartsTitle.Font.Italic = false;
            styleChartsTitle.Font.Bold = true;
            styleChartsTitle.ParagraphFormat.SpaceAfter = 2;
        }
    }
}
