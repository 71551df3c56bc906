using System;

namespace LORVETRO.Architecture.Entities
{
    /// <summary>
    /// Base for defining an entity with a generic ID.
    /// </summary>
    /// <typeparam name="TId">The type that the entity ID will be.</typeparam>
    public interface IGenericEntity<TId> : IEquatable<IGenericEntity<TId>>, IBaseObject
    {
        /// <summary>
        /// Gets or sets the ID of the <see cref="IGenericEntity{TId}"/>.
        /// </summary>
        /// <value>
        /// The ID of the <see cref="IGenericEntity{TId}"/>.
        /// </value>
        TId Id { get; set; }

        /// <summary>
        /// Determine whether this instance has an Id, or not.
        /// </summary>
        /// <returns>
        /// Returns <see langword="true"/> if this <see cref="IGenericEntity{TId}"/> 
        /// does not have an <see cref="Id"/>, <see langword="false"/> otherwise.
        /// </returns>
        bool IsTransient();
    }
}
