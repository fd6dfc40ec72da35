using System;

namespace GleamTech.Reflection
{
    /// <summary>
    /// Field accessor with a getter only, unlike IPropertyAccessor, which also sets.
    /// </summary>
    public interface IFieldAccessor
    {
        /// <summary>
        /// Dynamically gets the field value.
        /// </summary>
        /// <param name="instance"><see cref="Object"/> object</param>
        /// <returns>the field value of instance passed. For static fields instance can be passed null.</returns>
        Object GetValue(Object instance);
    }
}
