using System;
using System.IO;
using System.Web.UI.Design;

namespace GleamTech.AspNet.WebForms
{
    /// <summary>
    /// A designer that shows a control as a preview image at design time.
    /// </summary>
    public class ControlPreviewDesigner : ControlDesigner
    {
        /// <summary>
        /// An img element showing an image embedded in the control's assembly (by manifest
        /// resource name), as a data URL.
        /// </summary>
        protected string GetPreviewImageHtml(string resourceName, int width, int height)
        {
            string data;
            using (var stream = Component.GetType().Assembly.GetManifestResourceStream(resourceName))
            using (var memoryStream = new MemoryStream())
            {
                stream.CopyTo(memoryStream);
                data = Convert.ToBase64String(memoryStream.ToArray());
            }

            return string.Format("<img src=\"data:image/png;base64,{0}\" width=\"{1}\" height=\"{2}\" alt=\"\" />", data, width, height);
        }
    }
}
