namespace GleamTech.AspNet
{
    /// <summary>
    /// The session access a handler or one of its methods needs.
    /// </summary>
    public enum HandlerSessionMode
    {
        ReadOnly,
        Writable,
        RequiredForWrite
    }
}
