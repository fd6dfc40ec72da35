/// <summary>
/// Enumerates three kinds of module location: assembly, physical and dynamic.
/// </summary>
internal enum ModuleLocation
{
    Assembly,
    Physical,
    Dynamic
}
