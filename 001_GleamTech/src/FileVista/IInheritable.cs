namespace GleamTech.FileVista
{
    /// <summary>
    /// A value of an <see cref="InheritanceTree{T}"/> node that can take over what its parent sets.
    /// </summary>
    public interface IInheritable
    {
        bool Inherit { get; }

        void InheritFrom(IInheritable parent);
    }
}
