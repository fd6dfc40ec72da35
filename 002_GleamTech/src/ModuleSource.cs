/// <summary>
/// Defines three named values with explicit integers 0, 1 and 2.
/// </summary>
internal enum ModuleSource
{
    Assembly = 0,
    Physical = 1,
    Dynamic = 2,
}
