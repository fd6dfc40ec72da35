/*
 * Tags a class with one engine name, stored as text whether given as a DocumentEngine member's
 * name or as a raw string.
 */
using System;
using GleamTech.DocumentUltimate;

[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
internal class EngineNameAttribute : Attribute
{
    private readonly string _engine;

    public EngineNameAttribute(DocumentEngine engine)
    {
        _engine = engine.ToString();
    }

    public EngineNameAttribute(string engineName)
    {
        _engine = engineName;
    }

    public string EngineName
    {
        get { return _engine; }
    }
}
