using System.Collections.Generic;
using System.Linq;

namespace LORVETRO.Architecture.Utils.ExtensionMethods
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Keeps the first of each item, in order.
        /// </summary>
        public static IEnumerable<T> RemoveDuplicates<T>(this IEnumerable<T> source)
        {
            return source.Distinct();
        }
    }
}
