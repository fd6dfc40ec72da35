/*
 * Decides, for each resource that the HTML export passes in, whether it stays embedded or is
 * written as a file, and writes those files. External files go in a folder beside the output file,
 * named after it plus "_files". GetObjectStoringLocation records a file name for each id it sends
 * outside, and GetUrl and SaveExternal then look that name up. Those two therefore need the id to
 * have been registered first, or the dictionary lookup throws KeyNotFoundException. The files
 * themselves are created through the supplied callback together with the output context.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GleamTech.IO;

internal partial class PresentationConverter : EngineProviderBase {
    private class ExternalResourceStore : IResourceStore {
        private readonly GleamTech.DocumentUltimate.OutputContext outputContext;

        private readonly PhysicalPath resourceFolder;

        private readonly Func<GleamTech.DocumentUltimate.OutputContext, string, Stream> createFileCallback;

        private readonly GleamTech.DocumentUltimate.HtmlOutputOptions htmlOutputOptions;

        /// <summary>
        /// Maps a resource id to the file name chosen for it. Only resources sent outside are
        /// added, and Add throws if the same id arrives twice.
        /// </summary>
        private readonly Dictionary<int, string> fileNames;

        public ExternalResourceStore(GleamTech.DocumentUltimate.OutputContext outputContext, Func<GleamTech.DocumentUltimate.OutputContext, string, Stream> createFileCallback, GleamTech.DocumentUltimate.HtmlOutputOptions htmlOutputOptions) {
            this.outputContext = outputContext;
            PhysicalPath filePath = new PhysicalPath(outputContext.File.File);
            PhysicalPath parentPath = filePath.Parent();
            string folderName = filePath.FileNameWithoutExtension + "_files";
            // An output file with no parent folder gives an empty parent string, so the folder is
            // just the bare name, e.g. "deck.html" gives "deck_files" and "out/deck.html" gives
            // "out/deck_files".
            resourceFolder = parentPath.ToString().Length == 0 ? new PhysicalPath(folderName) : parentPath.Append(folderName);
            this.createFileCallback = createFileCallback;
            this.htmlOutputOptions = htmlOutputOptions;
            fileNames = new Dictionary<int, string>();
        }

        public ResourceLocation GetObjectStoringLocation(int id, byte[] entityData, string semanticName, string contentType, string recomendedExtension) {
            switch (contentType) {
                case "text/css":
                    if (htmlOutputOptions.ExternalCss) {
                        fileNames.Add(id, string.Format("stylesheet-{0}.{1}", id, recomendedExtension));
                        return ResourceLocation.External;
                    }
                    // CSS with ExternalCss off falls through to the embedded result at the end.
                    break;
                case "image/svg+xml":
                    // SVG images stay embedded even when ExternalImages is on, because this case
                    // comes before the generic image test.
                    return ResourceLocation.Embedded;
                default:
                    if (contentType.StartsWith("image/", StringComparison.OrdinalIgnoreCase) && htmlOutputOptions.ExternalImages) {
                        fileNames.Add(id, string.Format("image-{0}.{1}", id, recomendedExtension));
                        return ResourceLocation.External;
                    }
                    break;
            }
            return ResourceLocation.Embedded;
        }

        public string GetUrl(int id, int referrer) {
            // Returns a relative URL, the folder's own name plus the stored file name, e.g.
            // "deck_files/image-3.png". The referrer is not used.
            return resourceFolder.FileName + "/" + fileNames[id];
        }

        public void SaveExternal(int id, byte[] entityData) {
            // The full path joins the whole resource folder path, not only its name, so the file
            // lands next to the output file.
            PhysicalPath path = resourceFolder.Append(fileNames[id]);
            using (Stream stream = createFileCallback(outputContext, (string)path)) {
                stream.Write(entityData, 0, entityData.Length);
            }
        }
    }
}
