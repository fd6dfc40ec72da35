/*
 * Numbers the document engines from 1 to 9, leaving 0 without a named engine.
 */
namespace GleamTech.DocumentUltimate
{
    public enum DocumentEngine
    {
        Portable = 1,

        WordProcessing = 2,

        Spreadsheet = 3,

        Presentation = 4,

        Diagram = 5,

        ProjectManagement = 6,

        Email = 7,

        Imaging = 8,

        Cad = 9
    }
}
