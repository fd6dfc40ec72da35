/*
 * Serializes folder and file rows as lists of strings; a list left null is omitted from the
 * serialized output.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GleamTech.Web.UI
{
    [DataContract]
    public class FileManagerActionResult
    {
        [DataMember(EmitDefaultValue = false)]
        public List<List<string>> Folders { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public List<List<string>> Files { get; set; }
    }
}
