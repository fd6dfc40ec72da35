namespace GleamTech.AssemblyResolver
{
    /// <summary>
    /// Specifies .NET assembly type.
    /// </summary>
    public enum AssemblyType
    {
        /// <summary>
        /// Assembly contains no native code.
        /// </summary>
        Managed = 0,

        /// <summary>
        /// Assembly contains both managed and native code.
        /// </summary>
        MixedMode = 1,

        /// <summary>
        /// Assembly only contains native code.
        /// </summary>
        Native = 2
    }
}
