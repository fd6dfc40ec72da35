// Stand-in for the commercial diagram engine (namespace DiagramEngine: Document, its pages, load and
// save options), called by DiagramConverter.cs. A diagram page is the text of its page part (the
// shapes' texts); VSD/VSS/VST/VDW are binary and cannot be read by the stand-in.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using StandIns;

namespace DiagramEngine
{
    public class Document
    {
        private readonly List<Page> _pages;

        public Document(string path, DiagramLoadOptions loadOptions)
        {
            using (var stream = File.OpenRead(path))
                _pages = Load(stream, loadOptions);
        }

        public Document(Stream stream, DiagramLoadOptions loadOptions)
        {
            _pages = Load(stream, loadOptions);
        }

        public PageCollection Pages => new PageCollection(_pages.Count);

        public void Save(string path, SaveOptions2 saveOptions)
        {
            using (var stream = File.Create(path))
                Save(stream, saveOptions);
        }

        public void Save(Stream stream, SaveOptions2 saveOptions)
        {
            switch (saveOptions)
            {
                case SvgSaveOptions2 svg:
                    Writer.Write(new[] { _pages[svg.PageIndex] }, "svg", stream);
                    break;
                case ImageSaveOptions4 image:
                    var pages = image.Format == SaveFileFormat.Tiff ? _pages : _pages.Skip(image.PageIndex).Take(image.PageCount).ToList();
                    Writer.Write(pages, FormatOf(image.Format), stream, image.Resolution);
                    break;
            }
        }

        public void Save(string path, SaveFileFormat saveFormat)
        {
            using (var stream = File.Create(path))
                Save(stream, saveFormat);
        }

        public void Save(Stream stream, SaveFileFormat saveFormat) => Writer.Write(_pages, FormatOf(saveFormat), stream);

        private static string FormatOf(SaveFileFormat format) => format == SaveFileFormat.Tiff ? "tif" : format == SaveFileFormat.Jpeg ? "jpg" : format.ToString().ToLowerInvariant();

        /// <summary>
        /// Each page here gets a fixed size of 792 by 612 and holds only lines of text, whereas the
        /// engine reads each page's own size and its shapes.
        /// </summary>
        private static List<Page> Load(Stream stream, DiagramLoadOptions loadOptions)
        {
            return Reader.ReadParts(stream, loadOptions.Kind.ToString().ToLowerInvariant()).Select(lines =>
            {
                var page = new Page { Width = 792, Height = 612 };
                page.Lines.AddRange(lines);
                return page;
            }).ToList();
        }
    }

    public class PageCollection
    {
        internal PageCollection(int count) => Count = count;

        public int Count { get; }
    }

    public enum DiagramKind { Vsdx, Vsdm, Vstx, Vstm, Vssx, Vssm, Vdx, Vsx, Vtx, Vsd, Vss, Vst, Vdw }

    public enum SaveFileFormat { Vsdx, Vsdm, Vstx, Vstm, Vssx, Vssm, Vdx, Vsx, Vtx, Pdf, Xps, Html, Tiff, Svg, Emf, Jpeg, Png, Gif, Bmp }

    public class DiagramLoadOptions
    {
        public DiagramLoadOptions(DiagramKind kind) => Kind = kind;

        internal DiagramKind Kind { get; }
    }

    public abstract class SaveOptions2
    {
    }

    public class SvgSaveOptions2 : SaveOptions2
    {
        public int PageIndex { get; set; }
    }

    public class ImageSaveOptions4 : SaveOptions2
    {
        public ImageSaveOptions4(SaveFileFormat format) => Format = format;

        internal SaveFileFormat Format { get; }

        public int PageIndex { get; set; }

        public int PageCount { get; set; } = 1;

        public float Resolution { get; set; } = 96;
    }
}
