using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace GleamTech.Reflection.FastReflectionFactories
{
    /// <summary>
    /// Builds invokers that call a constructor through a compiled expression instead of reflection.
    /// </summary>
    public static class ConstructorInvokerFactory
    {
        public static IConstructorInvoker Create(ConstructorInfo constructorInfo)
        {
            if (constructorInfo == null)
                throw new ArgumentNullException(nameof(constructorInfo));

            var parametersParameter = Expression.Parameter(typeof(object[]), "parameters");
            var arguments = constructorInfo.GetParameters().Select((parameter, index) =>
                Expression.Convert(Expression.ArrayIndex(parametersParameter, Expression.Constant(index)), parameter.ParameterType));
            var body = Expression.Convert(Expression.New(constructorInfo, arguments), typeof(object));

            return new ConstructorInvoker(Expression.Lambda<Func<object[], object>>(body, parametersParameter).Compile());
        }

        private class ConstructorInvoker : IConstructorInvoker
        {
            private readonly Func<object[], object> _invoker;

            public ConstructorInvoker(Func<object[], object> invoker)
            {
                _invoker = invoker;
            }

            public object Invoke(params object[] parameters)
            {
                return _invoker(parameters);
            }
        }
    }
}
