// Part of the stand-ins of the commercial document engines (see README: Stand-ins): the plain
// page model that every stand-in engine loads a document into and saves from.
using System;
using System.Collections.Generic;
using System.Linq;

namespace StandIns
{
    /// <summary>
    /// One page: its size in points, its lines of text (top to bottom), placed images and line
    /// drawings (x1, y1, x2, y2 in points from the top left).
    /// </summary>
    internal class Page
    {
        public const double Margin = 36, LineHeight = 14, FontSize = 10;

        public double Width = 612, Height = 792;
        public readonly List<string> Lines = new List<string>();
        public readonly List<PlacedImage> Images = new List<PlacedImage>();
        public readonly List<double[]> Segments = new List<double[]>();

        public string Text => string.Join("\n", Lines);

        /// <summary>
        /// Lays lines out on as many pages as they need (at least one), wrapping long lines.
        /// </summary>
        public static List<Page> Paginate(IEnumerable<string> lines, double width = 612, double height = 792)
        {
            var perPage = (int)((height - 2 * Margin) / LineHeight);
            var wrapAt = (int)((width - 2 * Margin) / (FontSize * 0.55));
            var pages = new List<Page> { new Page { Width = width, Height = height } };

            foreach (var line in lines.SelectMany(l => Wrap(l ?? string.Empty, wrapAt)))
            {
                if (pages[pages.Count - 1].Lines.Count == perPage)
                    pages.Add(new Page { Width = width, Height = height });
                pages[pages.Count - 1].Lines.Add(line);
            }

            return pages;
        }

        private static IEnumerable<string> Wrap(string line, int wrapAt)
        {
            line = line.Replace("\t", "    ").TrimEnd();
            while (line.Length > wrapAt)
            {
                var cut = line.LastIndexOf(' ', wrapAt);
                if (cut <= 0)
                    cut = wrapAt;
                yield return line.Substring(0, cut);
                line = line.Substring(cut).TrimStart();
            }
            yield return line;
        }
    }

    /// <summary>
    /// An image placed on a page, in points from the top left, kept as PNG data.
    /// </summary>
    internal class PlacedImage
    {
        public double X, Y, Width, Height;
        public byte[] Png;
    }
}
