/*
 * Attaches a DocumentEngine to a field; the attribute is repeatable, so one field can list several
 * engines.
 */
using System;
using GleamTech.DocumentUltimate;

[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
internal class EngineFieldAttribute : Attribute
{
    #region Properties
    DocumentEngine engine;
    public DocumentEngine Engine
    {
        get { return engine; }
    }
    #endregion

    #region Constructor
    public EngineFieldAttribute(DocumentEngine engine)
    {
        this.engine = engine;
    }
    #endregion
}
