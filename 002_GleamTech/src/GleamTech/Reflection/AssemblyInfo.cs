using System;
using System.Reflection;

namespace GleamTech.Reflection
{
    /// <summary>
    /// Descriptive data of an assembly: its product name and version, read from its attributes.
    /// </summary>
    public class AssemblyInfo
    {
        public AssemblyInfo(Assembly assembly)
        {
            Assembly = assembly ?? throw new ArgumentNullException(nameof(assembly));

            var assemblyName = assembly.GetName();
            // Without an AssemblyProduct attribute the assembly's simple name stands for the product.
            Product = assembly.GetCustomAttribute<AssemblyProductAttribute>()?.Product ?? assemblyName.Name;
            Version = assemblyName.Version;
        }

        public Assembly Assembly { get; }

        public string Product { get; }

        public Version Version { get; }
    }
}
