namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// net48 lacks this attribute; the C# compiler only needs it to exist to emit a module initializer.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}
