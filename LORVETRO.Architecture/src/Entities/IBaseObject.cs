using System;
using System.Collections.Generic;
using System.Reflection;

namespace LORVETRO.Architecture.Entities
{
    /// <summary>
    /// Base interface to reduce the required methods when doing
    /// equality comparison of objects.
    /// </summary>
    public interface IBaseObject
    {
        /// <summary>
        /// Is the supplied object's domain signature the same as this one.
        /// This is useful to test equality without having to store dev-maintained
        /// hashcodes.
        /// <para/>Like all equality methods on <see cref="IBaseObject"/>, we are only
        /// checking for the object's domain equality, we are not checking for reference equality!
        /// </summary>
        /// <param name="compareTo">The object being compared against.</param>
        /// <returns>True if the signature is the same, false otherwise.</returns>
        bool HasSameObjectSignatureAs(IBaseObject compareTo);

        /// <summary>
        /// The properties that make up the domain signature.
        /// </summary>
        /// <returns>Returns an <see cref="IList{PropertyInfo}"/>.</returns>
        IEnumerable<PropertyInfo> GetSignatureProperties();

        /// <summary>
        /// Temporary: need to get around NH-1779, and although applied the suggested fix
        /// it hasn't had any effect on making the entity get the type the 'quick way'.
        /// </summary>
        /// <returns>The unproxied Type.</returns>
        Type GetTypeUnproxied();
    }
}
