namespace GleamTech.Reflection
{
    /// <summary>
    /// FastReflection factory interface which accepts a key and returns the appropriate value.
    /// </summary>
    /// <typeparam name="TKey">Key type</typeparam>
    /// <typeparam name="TValue">Value type</typeparam>
    public interface IFastReflectionFactory<TKey, TValue>
    {
        /// <summary>
        /// Creates a value according to the key passed.
        /// </summary>
        /// <param name="key">Key object.</param>
        /// <returns>Value object.</returns>
        TValue Create(TKey key);
    }
}
