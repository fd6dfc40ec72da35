/// <summary>
/// Three named origins a module can be tagged with: assembly, physical or dynamic.
/// </summary>
internal enum ModuleOrigin
{
    Assembly,

    Physical,

    Dynamic
}
