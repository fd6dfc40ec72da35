/*
 * Lets a visitor upload a document, convert it to a format picked from a drop-down list and
 * download the output files. On the first request the list is filled with each format that
 * DocumentFormatInfo reports as savable, with PDF preselected. On the Convert postback the upload
 * is saved into a new folder under App_Data/Converted and converted there. The repeater is then
 * bound to the files the conversion produced, and errors from parsing the format or from
 * converting are shown in the message label.
 */
using System;
using System.IO;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using GleamTech.AspNet;
using GleamTech.DocumentUltimate;
using GleamTech.Examples;
using GleamTech.FileProviders;

namespace DocumentUltimate.Examples
{
    /// <summary>
    /// Converts an uploaded document to the chosen format with DocumentConverter and offers the
    /// output files for download (through the example explorer's handler).
    /// </summary>
    public class ConverterPage : Page
    {
        protected FileUpload inputFile;
        protected DropDownList outputFormat;
        protected Label message;
        protected Repeater outputFiles;

        protected void Page_Load(object sender, EventArgs e)
        {
            // A DropDownList keeps its items and selection across postbacks, so the list is filled
            // only once; refilling it would reset the visitor's choice to PDF.
            if (IsPostBack)
                return;

            // Items are sorted by format name, and each item's value is that name, which
            // Convert_Click turns back into a DocumentFormat with Enum.Parse.
            foreach (var formatInfo in DocumentFormatInfo.Enumerate(DocumentFormatSupport.Save).OrderBy(f => f.Value.ToString()))
                outputFormat.Items.Add(new ListItem(formatInfo.Value + " - " + formatInfo.Description, formatInfo.Value.ToString()));
            outputFormat.SelectedValue = DocumentFormat.Pdf.ToString();
        }

        protected void Convert_Click(object sender, EventArgs e)
        {
            // When no file is chosen, nothing is created on disk.
            if (!inputFile.HasFile)
            {
                message.Text = "Choose a document to convert.";
                return;
            }

            // A new folder per conversion, named by a GUID in the "N" form (32 hex digits, no
            // hyphens), keeps uploads with the same file name apart.
            var folder = (string)Hosting.ResolvePhysicalPath("~/App_Data/Converted/" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // Path.GetFileName keeps only the last part of the posted name, so the file is saved
            // directly in the new folder.
            var fileName = Path.GetFileName(inputFile.FileName);
            inputFile.SaveAs(Path.Combine(folder, fileName));

            try
            {
                var format = (DocumentFormat)Enum.Parse(typeof(DocumentFormat), outputFormat.SelectedValue);
                // The entries of result.OutputFiles are combined with folder below, so they are
                // read as names relative to it.
                var result = DocumentConverter.Convert(new LocationFileProvider(folder, fileName), format);

                message.Text = "Converted in " + result.ElapsedTime.TotalSeconds.ToString("0.00") + " s:";
                // An output folder (e.g. Web's index.html with its files) is offered file by file.
                outputFiles.DataSource = result.OutputFiles.Select(f => Path.Combine(folder, f.TrimEnd('\\', '/')))
                    .SelectMany(f => Directory.Exists(f) ? Directory.GetFiles(f, "*", SearchOption.AllDirectories).OrderBy(p => p) : new[] { f }.AsEnumerable())
                    .Select(f => new
                    {
                        Name = f.Substring(folder.Length + 1),
                        Url = ExamplesConfiguration.GetDownloadUrl(f)
                    }).ToList();
                // Each item's Name is its path after folder and one separator; for example,
                // folder/doc/index.html gives doc/index.html.
                outputFiles.DataBind();
            }
            catch (Exception ex)
            {
                // HtmlEncode is needed because a Label writes its Text into the page markup
                // unencoded.
                message.Text = Server.HtmlEncode("Conversion failed: " + ex.Message);
            }
        }
    }
}
