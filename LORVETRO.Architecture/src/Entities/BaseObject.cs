using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace LORVETRO.Architecture.Entities
{
    /// <summary>
    /// Base class for all entity objects
    /// Effectively owns the equalities methods
    /// </summary>
    [Serializable]
    public abstract class BaseObject : IBaseObject
    {
        /// <summary>
        /// Mixes property hashes in order. For example, with type hash 7 and one property hash 5,
        /// the result is (7*31)^5 = 217^5 = 220.
        /// </summary>
        private const int HashMultiplier = 31;

        /// <summary>
        /// Each thread keeps its own cache, so the plain Dictionary is never shared across threads.
        /// The cost is that the signature properties are computed again on every thread.
        /// </summary>
        [ThreadStatic]
        private static Dictionary<Type, IEnumerable<PropertyInfo>> signaturePropertiesDictionary;

        /// <summary>
        /// This method is used to set the properties that make the object signature
        /// for comparisons. By default we will set all properties with the DomainSignature
        /// </summary>
        /// <returns>Returns an <see cref="IList{PropertyInfo}"/>.</returns>
        protected abstract IEnumerable<PropertyInfo> GetTypeSpecificSignatureProperties();

        /// <summary>
        /// Local Equals implementation to check if two BaseObject's are equals
        /// based on reference equality and then of the signature built from the
        /// outcome of <see cref="GetSignatureProperties"/>.
        /// </summary>
        /// <param name="obj">The object to compare to.</param>
        /// <returns>True if the current instance are the same as the one compared to.</returns>
        public override bool Equals(object obj)
        {
            BaseObject compareTo = obj as BaseObject;

            if (ReferenceEquals(this, compareTo))
                return true;

            // The other object's type is read through GetTypeUnproxied, so that a proxy and the
            // real class can still compare equal.
            bool equals = compareTo != null && GetType().Equals(((IBaseObject)compareTo).GetTypeUnproxied());
            return equals && ((IBaseObject)this).HasSameObjectSignatureAs(compareTo);
        }

        /// <summary>
        ///  As with <see cref="Equals(object)"/>, ensures that the hash codes
        /// are equal if and only if they are of same type, and their obect signature
        /// (built using <see cref="GetSignatureProperties"/>) has the same hascode.
        /// </summary>
        /// <returns>The hash code for the current instance.</returns>
        public override int GetHashCode()
        {
            IEnumerable<PropertyInfo> objectSignatureProperties = ((IBaseObject)this).GetSignatureProperties();
            int hashCode = GetType().GetHashCode();

            // Null property values are skipped, so null and missing values add nothing to the
            // hash.
            foreach (PropertyInfo signatureProperty in objectSignatureProperties)
            {
                var value = signatureProperty.GetValue(this, null);
                if (value != null)
                    hashCode = (hashCode * HashMultiplier) ^ value.GetHashCode();
            }

            // objects with no signature properties... have GetHashCode() of their default base implementation
            if (objectSignatureProperties.Any())
                return hashCode;

            // With no signature properties the hash falls back to identity, which matches the
            // reference fallback in HasSameObjectSignatureAs.
            return base.GetHashCode();
        }

        bool IBaseObject.HasSameObjectSignatureAs(IBaseObject compareTo)
        {
            IEnumerable<PropertyInfo> objectSignatureProperties = ((IBaseObject)this).GetSignatureProperties();

            foreach (PropertyInfo signatureProperty in objectSignatureProperties)
            {
                object thisSignatureValue = signatureProperty.GetValue(this, null);
                object thatSignatureValue = signatureProperty.GetValue(compareTo, null);

                // Two null values count as equal. The XOR catches the case where exactly one side
                // is null, and it runs before Equals so Equals is never called on null.
                if (thisSignatureValue != null || thatSignatureValue != null)
                {
                    if (thisSignatureValue == null ^ thatSignatureValue == null || !thisSignatureValue.Equals(thatSignatureValue))
                        return false;
                }
            }

            // objects with no signature properties... use the default base object equals implementation
            if (!objectSignatureProperties.Any())
                return base.Equals(compareTo);

            return true;
        }

        IEnumerable<PropertyInfo> IBaseObject.GetSignatureProperties()
        {
            if (signaturePropertiesDictionary == null)
                signaturePropertiesDictionary = new Dictionary<Type, IEnumerable<PropertyInfo>>();

            IEnumerable<PropertyInfo> properties;
            if (signaturePropertiesDictionary.TryGetValue(GetType(), out properties))
                return properties;

            // Caches the result by runtime type, so GetTypeSpecificSignatureProperties runs once
            // per type on each thread.
            return signaturePropertiesDictionary[GetType()] = GetTypeSpecificSignatureProperties();
        }

        Type IBaseObject.GetTypeUnproxied()
        {
            // base.GetType() is object.GetType and always gives the real runtime type. It ignores
            // the virtual GetType hiding declared below.
            return base.GetType();
        }

        /// <summary>
        /// See the comments on: NH-1779 Property getters cannot be overridden properly?, for details.
        /// We basically had to override GetType in every child class and call <see cref="IBaseObject.GetTypeUnproxied"/>.
        /// But we have to do this because of a NHibernate bug.
        /// </summary>
        public virtual Type GetType()
        {
            return ((IBaseObject)this).GetTypeUnproxied();
        }
    }
}
