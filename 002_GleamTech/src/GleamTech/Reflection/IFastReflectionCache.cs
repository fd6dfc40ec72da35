namespace GleamTech.Reflection
{
    /// <summary>
    /// FastReflection cache interface which mantains the relation between keys and instances created by <see cref="IFastReflectionFactory{TKey,TValue}"/>.
    /// </summary>
    /// <typeparam name="TKey">Key type</typeparam>
    /// <typeparam name="TValue">Value type</typeparam>
    public interface IFastReflectionCache<TKey, TValue>
    {
        /// <summary>
        /// Gets a value that is created by <see cref="IFastReflectionFactory{TKey,TValue}"/> or committed to the the cache before.
        /// </summary>
        /// <param name="key">Key object.</param>
        /// <returns>Value object.</returns>
        TValue Get(TKey key);
    }
}
