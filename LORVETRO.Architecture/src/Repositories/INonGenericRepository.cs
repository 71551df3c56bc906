/*
 * Repository contract for entity types known only at runtime: operations take a Type or a type
 * name string and return object or untyped lists.
 */
using System;
using System.Collections;
using LORVETRO.Architecture.Queries;
using System.Collections.Generic;

namespace LORVETRO.Architecture.Repositories
{
    public interface INonGenericRepository
    {
        object GetById(object id, Type type);

        object GetByMember(object memberValue, string memberName, Type type);

        IList GetAll(Type type);

        long GetCount(Type type);

        object GetRandom(Type type);

        void Save(object entity);

        void Delete(object entity);

        object UnProxy(object proxiedEntity);

        Type GetConcreteType(object proxiedEntity);

        /// <summary>
        /// Search and count take the properties to search, display and order by as strings; search
        /// also takes first-result and max-result paging.
        /// </summary>
        IList SearchInObject
            (string searchText, string propertiesToSearchOn, string displayProperties, string orderByProperty,
            string orderByDirection, string type, int firstResult, int maxResult);

        int CountInObject(string searchText, string propertiesToSearchOn, string type);
    }
}
