/*
 * Names the fourteen categories that DocumentFormat members are tagged with through FormatGroup,
 * each with a Description display string. Values run from 1 to 14, and there is no zero member.
 */
using System.ComponentModel;

namespace GleamTech.DocumentUltimate
{
    public enum DocumentFormatGroup
    {
        // ReSharper disable UnusedMember.Global
        [Description("Portable Formats")]
        Portable = 1,

        [Description("Word Processing Formats")]
        WordProcessing = 2,

        [Description("Spreadsheet Formats")]
        Spreadsheet = 3,

        [Description("Presentation Formats")]
        Presentation = 4,

        [Description("Diagram Formats")]
        Diagram = 5,

        [Description("Project Management Formats")]
        ProjectManagement = 6,

        [Description("Email Formats")]
        Email = 7,

        [Description("Ebook Formats")]
        Ebook = 8,

        [Description("Markup Formats")]
        Markup = 9,

        [Description("Text Formats")]
        Text = 10,

        /// <summary>
        /// The names and numbers 1 to 7 here match those in DocumentEngine. From Ebook on they
        /// diverge: Cad is 11 here but 9 there.
        /// </summary>
        [Description("Cad Formats")]
        Cad = 11,

        [Description("Scanner Image Formats")]
        ScannerImage = 12,

        [Description("Vector Image Formats")]
        VectorImage = 13,

        [Description("Raster Image Formats")]
        RasterImage = 14
        // ReSharper restore UnusedMember.Global
    }
}
