/*
 * Looks up, one time, the Type and MethodInfo objects for the bootstrap template and the resolver,
 * so other code can reach Initialize and both Register methods by reflection. The binding flags
 * include non-public and static members, which lets the internal AssemblyBootstrap.Register be
 * found. A name that is not found leaves its property null.
 */
using System;
using System.Reflection;

namespace GleamTech.AssemblyResolver
{
    /// <summary>
    /// Provides reflection for <see cref="AssemblyResolver"/>.
    /// </summary>
    public static class AssemblyResolverReflection
    {
        static AssemblyResolverReflection()
        {
            var bindingFlags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

            AssemblyBootstrap = typeof(Template.AssemblyBootstrap);
            AssemblyBootstrapParametersAttribute = typeof(Template.AssemblyBootstrap.ParametersAttribute);
            AssemblyBootstrapInitialize = AssemblyBootstrap.GetMethod("Initialize", bindingFlags);
            AssemblyBootstrapRegister = AssemblyBootstrap.GetMethod("Register", bindingFlags);

            AssemblyResolver  = typeof(AssemblyResolver);
            AssemblyResolverRegister = AssemblyResolver.GetMethod("Register", bindingFlags);
        }

        public static Type AssemblyBootstrap { get; }
        public static Type AssemblyBootstrapParametersAttribute { get; }
        public static MethodInfo AssemblyBootstrapInitialize { get; }
        public static MethodInfo AssemblyBootstrapRegister { get; }

        public static Type AssemblyResolver { get; }
        public static MethodInfo AssemblyResolverRegister { get; }
    }
}
