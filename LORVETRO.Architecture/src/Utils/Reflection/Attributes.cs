using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace LORVETRO.Architecture.Utils.Reflection
{
    public static class Attributes
    {
        /// <summary>
        /// The public properties of the object's runtime type that carry TAttribute. With inherit,
        /// an override (such as a proxy's) still counts when the overridden property carries it.
        /// </summary>
        public static IEnumerable<PropertyInfo> GetPropertiesWithAttribute<TAttribute>(object obj, bool inherit)
            where TAttribute : Attribute
        {
            return obj.GetType().GetProperties()
                .Where(p => Attribute.IsDefined(p, typeof(TAttribute), inherit))
                .ToList();
        }
    }
}
