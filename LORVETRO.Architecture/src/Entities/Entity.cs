/*
 * Entity base fixed to a long id, reusing the generic entity's equality.
 */
using System;
using System.Linq.Expressions;
using LORVETRO.Architecture.Repositories;

namespace LORVETRO.Architecture.Entities
{
    [Serializable]
    public abstract class Entity : GenericEntity<long>, IEntity { }
}
