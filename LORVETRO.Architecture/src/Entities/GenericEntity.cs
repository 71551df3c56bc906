using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml.Serialization;
using LORVETRO.Architecture.Utils.Reflection;

namespace LORVETRO.Architecture.Entities
{
    [Serializable]
    public abstract class GenericEntity<TId> : BaseObject, IGenericEntity<TId>
    {
        private const int HASH_MULTIPLIER = 31;
        [XmlIgnore]
        protected TId id;
        /// <summary>
        /// The hash is fixed the first time it is asked for, even if Id changes later. This keeps
        /// the entity stable inside hashed collections while it moves from transient to persisted.
        /// </summary>
        private int? cachedHashcode;

        /// <summary>
        /// Gets or sets the ID of the <see cref="IGenericEntity{TId}"/>.
        /// </summary>
        /// <value>
        /// The ID of the <see cref="IGenericEntity{TId}"/>.
        /// </value>
        [XmlIgnore]
        public virtual TId Id
        {
            get { return id; }
            set { id = value; }
        }

        /// <summary>
        /// Determine whether this instance has an Id, or not.
        /// </summary>
        /// <returns>
        /// Returns <see langword="true"/> if this <see cref="IGenericEntity{TId}"/> 
        /// does not have an <see cref="Id"/>, <see langword="false"/> otherwise.
        /// </returns>
        public virtual bool IsTransient()
        {
            // An Id equal to its default value, such as 0 for long, counts as having no Id. So 0
            // is never a persisted Id.
            return Id == null || Id.Equals(default(TId));
        }

        protected override IEnumerable<PropertyInfo> GetTypeSpecificSignatureProperties()
        {
            return Attributes.GetPropertiesWithAttribute<DomainSignatureAttribute>(this, true);
        }

        /// <summary>
        /// Local Equals implementation to check if two generic entities are equals
        /// based on generic equality, reference equality and then of the signature built
        /// from the outcome of <see cref="GetSignatureProperties"/>.
        /// </summary>
        /// <param name="compareTo">The object to compare to.</param>
        /// <returns>True if the current instance are the same as the one compared to.</returns>
        public virtual bool Equals(IGenericEntity<TId> compareTo)
        {
            if (ReferenceEquals(this, compareTo))
                return true;

            if (compareTo == null || (!GetType().Equals(compareTo.GetTypeUnproxied())))
                return false;

            // Two persisted entities are equal whenever their Ids match, and their signature
            // properties are not looked at.
            if (HasSameNonDefaultIdAs(compareTo))
                return true;

            // Since the Ids aren't the same, let's check their: (both are transient AND have the same signature)...
            return IsTransient() && compareTo.IsTransient() && ((IBaseObject)this).HasSameObjectSignatureAs(compareTo);
        }

        public override bool Equals(object obj)
        {
            // Anything that is not an entity with the same Id type is never equal.
            if (!(obj is IGenericEntity<TId>))
                return false;

            return Equals((IGenericEntity<TId>)obj);
        }

        /// <summary>
        /// As with <see cref="Equals(IGenericEntity{TId})"/>. Cache needs to be resetted if the Id has changed.
        /// </summary>
        /// <returns>The <see cref="IGenericEntity{TId}"/>'s hash code.</returns>
        public override int GetHashCode()
        {
            if (cachedHashcode.HasValue)
                return cachedHashcode.Value;

            // A transient entity uses the signature-based hash. A persisted one hashes its type
            // and Id, for example (typeHash*31)^Id.GetHashCode().
            if (IsTransient())
            {
                cachedHashcode = base.GetHashCode();
            }
            else
            {
                int hashCode = GetType().GetHashCode();
                cachedHashcode = (hashCode * HASH_MULTIPLIER) ^ Id.GetHashCode();
            }

            return cachedHashcode.Value;
        }

        private bool HasSameNonDefaultIdAs(IGenericEntity<TId> compareTo)
        {
            return (!IsTransient() && !compareTo.IsTransient()) && Id.Equals(compareTo.Id);
        }

    }
}
