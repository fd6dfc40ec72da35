/*
 * Tags a converter class with the engine it implements; RegisterEngines reads it without
 * inheritance to fill its engine table, and a class may carry only one.
 */
using System;
using GleamTech.DocumentUltimate;

[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
internal class EngineAttribute : Attribute
{
    #region Properties
    DocumentEngine engine;
    public DocumentEngine Engine
    {
        get { return engine; }
    }
    #endregion

    #region Constructor
    public EngineAttribute(DocumentEngine engine)
    {
        this.engine = engine;
    }
    #endregion
}
