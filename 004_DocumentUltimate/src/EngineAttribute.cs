/*
 * Attaches one engine name to a class, either a DocumentEngine value's ToString text or a given
 * string, and exposes it read-only.
 */
using System;
using GleamTech.DocumentUltimate;

[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
internal class EngineAttribute : Attribute
{
    private readonly string _engineName;

    public EngineAttribute(DocumentEngine engine)
    {
        _engineName = engine.ToString();
    }

    public EngineAttribute(string engineName)
    {
        // The name is stored unchecked, so null or empty values pass straight through to
        // EngineName.
        _engineName = engineName;
    }

    public string EngineName
    {
        get
        {
            return _engineName;
        }
    }
}
