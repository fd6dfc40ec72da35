/*
 * Wraps the container assembly being registered with the name that appears in log lines and in its
 * extract folder names.
 */
using System.Reflection;
using System.IO;

namespace GleamTech.AssemblyResolver
{
    internal class ContainerAssembly
    {
        public ContainerAssembly(Assembly assembly)
        {
            Assembly = assembly;

            var assemblyName = assembly.GetName();

            // An assembly loaded from bytes has an empty Location, so its simple name is used
            // instead.
            FileName = string.IsNullOrEmpty(assembly.Location)
                ? assemblyName.Name
                : Path.GetFileName(assembly.Location);

            ExtractSubfolderPrefix = FileName + "-";
        }

        public Assembly Assembly { get; }

        public string FileName { get; }

        public string ExtractSubfolderPrefix { get; }
        /// <summary>
        /// Left null by the constructor and assigned by Register once the configuration has been
        /// read.
        /// </summary>
        public string ExtractSubfolder { get; set; }
    }
}
