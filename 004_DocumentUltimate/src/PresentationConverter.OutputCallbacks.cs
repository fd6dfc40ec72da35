/*
 * Writes the loaded presentation out, either one slide at a time as SVG or as a raster image, or
 * as one whole document. Save fills in the owner, output context, image options and save options
 * before passing these methods on. The page methods get 1-based page numbers and turn them into
 * slide indexes. The whole-document methods use the format that GetSaveFormat maps from the output
 * context.
 */
using System.Drawing;
using System.IO;

internal partial class PresentationConverter : EngineProviderBase {
    private sealed class PresentationOutputCallbacks {
        public PresentationConverter owner;

        public GleamTech.DocumentUltimate.ImageOutputOptions imageOptions;

        public GleamTech.DocumentUltimate.OutputContext outputContext;

        public PresentationSaveOptions saveOptions;

        public PresentationOutputCallbacks() {
        }

        internal void WritePageSvgToFile(int pageNumber, string path) {
            // Page numbers are 1-based, while the slide collection is 0-based, so page 1 is slide
            // 0.
            int index = pageNumber - 1;
            // File.Create replaces any existing file at the path.
            using (FileStream stream = File.Create(path)) {
                owner.document.Slides[index].WriteAsSvg(stream);
            }
        }

        internal void WritePageSvgToStream(int pageNumber, Stream stream) {
            int index = pageNumber - 1;
            owner.document.Slides[index].WriteAsSvg(stream);
        }

        internal void RenderPageToFile(int pageNumber, string path) {
            int index = pageNumber - 1;
            // Scales the thumbnail by resolution over 72, e.g. a resolution of 144 gives a scale
            // of 2 on both axes.
            float scale = (float)(imageOptions.Resolution / 72.0);
            using (Bitmap bitmap = owner.document.Slides[index].GetThumbnail(scale, scale)) {
                // The bitmap encoder is picked from the output format, so one method serves BMP,
                // GIF, PNG and JPG.
                bitmap.Save(path, TiffImageHelper.GetImageFormat(outputContext.Format));
            }
        }

        internal void RenderPageToStream(int pageNumber, Stream stream) {
            int index = pageNumber - 1;
            float scale = (float)(imageOptions.Resolution / 72.0);
            using (Bitmap bitmap = owner.document.Slides[index].GetThumbnail(scale, scale)) {
                bitmap.Save(stream, TiffImageHelper.GetImageFormat(outputContext.Format));
            }
        }

        internal void SaveToFile(string path) {
            // saveOptions is only non-null for HTML and TIFF output. Every other format takes the
            // overload without parameters.
            if (saveOptions != null) {
                owner.document.Save(path, PresentationConverter.GetSaveFormat(outputContext), (PresentationSaveParameters)saveOptions);
            } else {
                owner.document.Save(path, PresentationConverter.GetSaveFormat(outputContext));
            }
        }

        internal void SaveToStream(Stream stream) {
            if (saveOptions != null) {
                owner.document.Save(stream, PresentationConverter.GetSaveFormat(outputContext), (PresentationSaveParameters)saveOptions);
            } else {
                owner.document.Save(stream, PresentationConverter.GetSaveFormat(outputContext));
            }
        }
    }
}
