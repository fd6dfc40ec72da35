namespace GleamTech.AssemblyResolver
{
    /// <summary>
    /// Specifies the target architecture for a .NET assembly.
    /// </summary>
    public enum AssemblyArchitecture
    {
        /// <summary>
        /// Architecture is not set. Assemblies of this architecture are excluded on register.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Architecture is not supported.
        /// </summary>
        NotSupported = 1,

        /// <summary>
        /// Assembly is built for the x86 machine architecture.
        /// </summary>
        x86 = 2,

        /// <summary>
        /// Assembly is built for x64 machine architecture.
        /// </summary>
        x64 = 3,

        /// <summary>
        /// Assembly is neutral to machine architecture.
        /// </summary>
        AnyCPU = 4
    }
}
