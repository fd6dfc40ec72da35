/*
 * Holds the merged assembly list and the log flags that Register reads from a container's
 * resource. The stored form is DataContract XML that is encrypted as a whole.
 */
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;
using GleamTech.Cryptography;

namespace GleamTech.AssemblyResolver
{
    [DataContract(Namespace = "")]
    public class MergedConfiguration
    {
        public MergedConfiguration()
        {
            SetDefaults();
        }

        [DataMember(Order = 1)]
        public List<MergedAssembly> MergedAssemblies { get; set; }
        
        [DataMember(Order = 2)]
        public bool FileLogEnabled { get; set; }

        [DataMember(Order = 3)]
        public bool DebuggerLogEnabled { get; set; }

        private void SetDefaults()
        {   
            MergedAssemblies = new List<MergedAssembly>();
        }

        /// <summary>
        /// Restores default values before deserialization.
        /// </summary>
        /// <param name="context">Describes the source and destination of a given serialized stream,
        /// and provides an additional caller-defined context.</param>
        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            // DataContractSerializer builds the object without running the constructor, so
            // defaults are set here. A document with no MergedAssemblies element then yields an
            // empty list instead of null.
            SetDefaults();
        }

        public static byte[] Serialize(MergedConfiguration mergedConfiguration)
        {
            using (var memoryStream = new MemoryStream())
            {
                var dataContractSerializer = new DataContractSerializer(typeof(MergedConfiguration));

                // Writes UTF-8, indented XML that starts with an XML declaration.
                using (var xmlWriter = new XmlTextWriter(memoryStream, System.Text.Encoding.UTF8) {Formatting = Formatting.Indented})
                {
                    xmlWriter.WriteStartDocument();
                    dataContractSerializer.WriteObject(xmlWriter, mergedConfiguration);
                    xmlWriter.WriteEndDocument();
                }
                
                // The writer is disposed before ToArray, so all buffered XML is included; the
                // whole byte array is then encrypted.
                return CryptoManager.Encrypt(memoryStream.ToArray());
            }
        }

        public static MergedConfiguration Deserialize(Stream stream)
        {
            var dataContractSerializer = new DataContractSerializer(typeof(MergedConfiguration));

            using (var memoryStream = new MemoryStream())
            {
                CryptoManager.Decrypt(stream, memoryStream);
                // Decrypt leaves the position at the end of the written data, so the stream is
                // rewound before ReadObject.
                memoryStream.Position = 0;

                return (MergedConfiguration)dataContractSerializer.ReadObject(memoryStream);
            }
        }
    }
}
