using System.Linq.Expressions;

namespace DRADANIX.ParameterModels.Models
{
    /// <summary>
    /// Builds compiled constructor calls, so that many instances can be made without reflection
    /// on each call.
    /// </summary>
    public static class FastReflection
    {
        public delegate T ObjectActivator<T>(params object[] args);

        /// <summary>
        /// Gives an activator that calls T's public parameterless constructor; the arguments are
        /// ignored.
        /// </summary>
        public static ObjectActivator<T> GetActivator<T>()
        {
            ParameterExpression args = Expression.Parameter(typeof(object[]), "args");
            return Expression.Lambda<ObjectActivator<T>>(Expression.New(typeof(T)), args).Compile();
        }
    }
}
