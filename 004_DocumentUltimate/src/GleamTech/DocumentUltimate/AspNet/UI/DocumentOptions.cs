/*
 * Lets Web Forms markup set the watermarks, attachments and input options of a document as inner
 * elements. It does this by redeclaring the base collections with PersistenceMode.InnerProperty.
 */
using GleamTech.DocumentUltimate.Caching;
using System.Web.UI;
using System.Collections.ObjectModel;

namespace GleamTech.DocumentUltimate.AspNet.UI
{
    public class DocumentOptions : DocumentCacheOptions
    {
        /// <summary>
        /// Each property reads and writes the base collection, so the base class's methods see
        /// whatever the markup set.
        /// </summary>
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public new Collection<Watermark> Watermarks
        {
            get { return base.Watermarks; }
            set { base.Watermarks = value; }
        }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public new Collection<Attachment> Attachments
        {
            get { return base.Attachments; }
            set { base.Attachments = value; }
        }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public new Collection<InputOptions> InputOptions
        {
            get { return base.InputOptions; }
            set { base.InputOptions = value; }
        }
    }
}
