/*
 * Maps between entity members and their database storage using NHibernate's class metadata,
 * reached through the owning repository's current session factory. GetStorageInfo goes from a
 * member to its table and columns, and GetEntityInfo goes back from a column name to the member
 * mapped onto it.
 */
using System.Reflection;
using LORVETRO.Architecture.Entities;
using LORVETRO.Architecture.Utils.Reflection;
using NHibernate;
using NHibernate.Mapping;
using NHibernate.Metadata;
using NHibernate.Persister.Entity;
using NHibernate.Type;
using System;
using System.Linq.Expressions;

namespace LORVETRO.Architecture.NHibernate.Repositories
{
    public class NHibernateUnderlyingStorage<TId, T> : IGenericUnderlyingStorage<TId, T> where T:class, IGenericEntity<TId>
    {
        readonly NHibernateGenericRepository<T, TId> repository;

        public NHibernateUnderlyingStorage(NHibernateGenericRepository<T, TId> repository)
        {
            this.repository = repository;
        }

        /// <summary>
        /// Returns null when T has no class metadata or when the persister rejects the property
        /// name; the member expression must resolve to a property of T.
        /// </summary>
        public StorageInfo? GetStorageInfo(Expression<Func<T, object>> member)
        {
            ISessionFactory sessionFactory = repository.SessionProvider.GetSession().SessionFactory;
            Type type = typeof(T);
            PropertyInfo prop = member.GetProperty<T>();
            string propName = prop.Name;
            AbstractEntityPersister aep = (AbstractEntityPersister) sessionFactory.GetClassMetadata(type);

            if (aep != null)
            {
                try
                {
                    string[] columnNames = aep.GetPropertyColumnNames(propName);
                    
                    return new StorageInfo(aep.TableName, columnNames);
                }
                catch (Exception)
                {
                   return default(StorageInfo?);
                }

            }

            return null;
        }

        /// <summary>
        /// Finds the member mapped to exactly this one column, compared case-sensitively;
        /// properties spread over several columns, collections, associations and components never
        /// match, and null is returned when nothing matches.
        /// </summary>
        public EntityInfo<TId, T>? GetEntityInfo(string column)
        {
            ISessionFactory sessionFactory = repository.SessionProvider.GetSession().SessionFactory;
            Type type = typeof(T);
            AbstractEntityPersister aep = (AbstractEntityPersister)sessionFactory.GetClassMetadata(type);
            IClassMetadata nhClassMetadata = sessionFactory.GetClassMetadata(type);
            foreach (string propName in nhClassMetadata.PropertyNames)
            {
                string[] columnNames = aep.GetPropertyColumnNames(propName);
                IType iType = aep.GetPropertyType(propName);
                if (columnNames.Length == 1 && columnNames[0] == column && !iType.IsCollectionType && !iType.IsEntityType && !iType.IsComponentType)
                {
                    MemberInfo[] memberInfos = type.GetMember(propName);
                    // A member is returned only when the name resolves to exactly one member;
                    // otherwise the search goes on.
                    if (memberInfos.Length == 1)
                    {
                        return new EntityInfo<TId, T>(type, memberInfos[0]);
                    }
                }
            }

            // PropertyNames leaves out the identifier, so the id column is checked separately
            // after the regular properties.
            string[] columnIdNames = aep.GetPropertyColumnNames(nhClassMetadata.IdentifierPropertyName);
            if (columnIdNames.Length == 1 && columnIdNames[0] == column)
            {
                MemberInfo[] memberInfos = type.GetMember(nhClassMetadata.IdentifierPropertyName);
                if (memberInfos.Length == 1)
                {
                    return new EntityInfo<TId, T>(type, memberInfos[0]);
                }
            }

            return null;
        }
    }
}
