/*
 * A serializable result whose optional properties each hold rows of strings, with one inner list
 * per row.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GleamTech.FileVista
{
    [DataContract]
    public class ActionResult
    {
        /// <summary>
        /// With EmitDefaultValue=false, a property is left out of the serialized output while it is
        /// null, so only the lists that were set appear.
        /// </summary>
        [DataMember(EmitDefaultValue=false)]
        public List<List<string>> Users { get; set; }
        [DataMember(EmitDefaultValue=false)]
        public List<List<string>> Groups { get; set; }
        [DataMember(EmitDefaultValue=false)]
        public List<List<string>> RootFolders { get; set; }
        [DataMember(EmitDefaultValue=false)]
        public List<List<string>> Events { get; set; }
        [DataMember(EmitDefaultValue=false)]
        public List<List<string>> UsersAndGroups { get; set; }
        [DataMember(EmitDefaultValue=false)]
        public List<List<string>> FoldersOfRootFolder { get; set; }
    }
}
