/*
 * Marks an engine class with its registry name and priority. The enum constructor uses the
 * member's name and its numeric value; with the string constructor, a null priority becomes
 * int.MaxValue at registration.
 */
using System;
using GleamTech.DocumentUltimate;

[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
class EngineAttribute : Attribute
{
    private readonly string _engine;
    private readonly int? _priority;

    public EngineAttribute(DocumentEngine engine)
    {
        _engine = engine.ToString();
        _priority = (int)engine;
    }

    public EngineAttribute(string engineName, int? priority = null)
    {
        _engine = engineName;
        _priority = priority;
    }

    public string EngineName
    {
        get { return _engine; }
    }

    public int? Priority
    {
        get { return _priority; }
    }
}
