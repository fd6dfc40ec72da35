/*
 * Supplies the design-time view of the viewer control as an 800 by 600 preview image taken from
 * the embedded resource store.
 */
using System.Web.UI.Design;
using GleamTech.AspNet.WebForms;
using GleamTech.DocumentUltimate.AspNet.UI;

namespace GleamTech.DocumentUltimate.AspNet.WebForms
{
    class DocumentViewerDesigner : ControlPreviewDesigner
    {
        public override string GetDesignTimeHtml()
        {
            return base.GetPreviewImageHtml(DocumentUltimateWebConfiguration.AssemblyResourceStore.Get("Images\\DocumentViewerDesigner.png").Resource.Name, 800, 600);
        }
    }
}
