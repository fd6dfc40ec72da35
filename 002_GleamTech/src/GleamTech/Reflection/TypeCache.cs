using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace GleamTech.Reflection
{
    /// <summary>
    /// The types of one assembly, read once and kept for later searches.
    /// </summary>
    public class TypeCache
    {
        private static readonly ConcurrentDictionary<Assembly, TypeCache> Caches = new ConcurrentDictionary<Assembly, TypeCache>();

        private readonly Type[] _types;

        private TypeCache(Assembly assembly)
        {
            try
            {
                _types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                // Types that could not be loaded are skipped; the others are still searchable.
                _types = ex.Types.Where(type => type != null).ToArray();
            }
        }

        public static TypeCache Get(Assembly assembly)
        {
            return Caches.GetOrAdd(assembly, a => new TypeCache(a));
        }

        /// <summary>
        /// Classes (public or not) that derive from the given class; with concreteOnly, abstract
        /// ones are left out.
        /// </summary>
        public IEnumerable<Type> FindInheritedClasses(Type baseClass, bool concreteOnly)
        {
            return _types.Where(type => type.IsClass && type.IsSubclassOf(baseClass) && (!concreteOnly || !type.IsAbstract));
        }
    }
}
