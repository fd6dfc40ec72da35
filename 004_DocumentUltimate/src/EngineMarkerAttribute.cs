/*
 * Marks a field with a DocumentEngine; it is repeatable on one field, and only fields may carry
 * it.
 */
using System;
using GleamTech.DocumentUltimate;

[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
internal class EngineMarkerAttribute : Attribute
{
    #region Properties
    DocumentEngine engine;
    public DocumentEngine Engine
    {
        get { return engine; }
    }
    #endregion

    #region Constructor
    public EngineMarkerAttribute(DocumentEngine engine)
    {
        this.engine = engine;
    }
    #endregion
}
