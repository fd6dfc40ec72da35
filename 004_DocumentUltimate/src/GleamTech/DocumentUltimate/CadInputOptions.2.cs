using System.Drawing;
using GleamTech.IO;

namespace GleamTech.DocumentUltimate
{
    /// <summary>
    /// Represents options for a CAD input.
    /// </summary>
    public class CadInputOptions : InputOptions
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CadInputOptions" /> class.
        /// </summary>
        public CadInputOptions()
        {
            // Both constructors set White as the default background, so a new default must be set
            // in both of them.
            RenderBackgroundColor = Color.White;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CadInputOptions" /> class.
        /// </summary>
        /// <param name="format">The input format.</param>
        public CadInputOptions(DocumentFormat format)
            : base(format)
        {
            // Keep this default the same as in the parameterless constructor.
            RenderBackgroundColor = Color.White;
        }

        /// <summary>
        /// The background color used when rendering to a raster (bitmap) output.
        /// </summary>
        public Color RenderBackgroundColor { get; set; }

        /// <summary>
        /// The foreground color used when rendering to a raster (bitmap) output. If <c>Null</c>, color will be taken from the document.
        /// </summary>
        public Color? RenderForegroundColor { get; set; }
    }
}
