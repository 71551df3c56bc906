/*
 * Checks a Type against T exactly; subclasses and implementers don't match.
 */
using System;

namespace LORVETRO.Architecture.Utils.ExtensionMethods
{
    public static class TypeExtensions
    {
        public static bool Is<T>(this Type type)
        {
            return type == typeof(T);
        }
    }
}
