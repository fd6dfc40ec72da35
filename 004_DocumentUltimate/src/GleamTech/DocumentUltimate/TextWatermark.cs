/*
 * Adds text-specific settings to Watermark: the text, its alignment, font, font colour, and a flag
 * for using the font size.
 */
using System.Drawing;

namespace GleamTech.DocumentUltimate
{
    public sealed class TextWatermark : Watermark
    {
        public TextWatermark()
        {

        }

        public string Text { get; set; }

        public TextAlignment TextAlignment { get; set; }

        public Font Font { get; set; }

        public Color FontColor { get; set; }

        public bool UseFontSize { get; set; }
    }
}
