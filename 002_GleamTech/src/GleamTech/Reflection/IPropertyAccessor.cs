using System;

namespace GleamTech.Reflection
{
    /// <summary>
    /// Works on Object, so value types are boxed and type mismatches show up only at run time.
    /// </summary>
    public interface IPropertyAccessor
    {
        /// <summary>
        /// Dynamically gets the property value
        /// </summary>
        /// <param name="instance"><see cref="Object" /> object</param>
        /// <returns>the property value of instance passed</returns>
        Object GetValue(Object instance);

        /// <summary>
        /// Dynamically sets the property value
        /// </summary>
        /// <param name="instance"><see cref="Object" /> Instance object</param>
        /// <param name="value"><see cref="Object" /> The property value to set. Usually it sould be the same type passed in Property declaration</param>
        void SetValue(Object instance, Object value);
    }
}
