/*
 * Hands out repositories built from this service's session provider, query executor and logger.
 * Each GetRepository call makes a new repository instance, so repositories share nothing except
 * those three services. The methods are virtual, so a subclass can return other implementations.
 */
using LORVETRO.Architecture.Entities;
using LORVETRO.Architecture.Repositories;
using LORVETRO.Architecture.Logging;
using LORVETRO.Architecture.NHibernate.SessionManagement;
using LORVETRO.Architecture.Queries;

namespace LORVETRO.Architecture.NHibernate.Repositories
{
    public class NHibernateRepositoryService : IRepositoryService
    {
        private readonly ISessionProviderService sessionProviderService;
        private readonly IQueryExecutorService queryExecutorService;
        private readonly ILogService logService;

        public NHibernateRepositoryService(ISessionProviderService sessionProviderService, IQueryExecutorService queryExecutorService, ILogService logService)
        {
            this.sessionProviderService = sessionProviderService;
            this.queryExecutorService = queryExecutorService;
            this.logService = logService;
        }

        /// <summary>
        /// Shorthand for long-keyed entities, returning the NHibernateRepository subclass.
        /// </summary>
        public virtual IRepository<T> GetRepository<T>() where T : class, IGenericEntity<long>
        {
            return new NHibernateRepository<T>(sessionProviderService,queryExecutorService,logService);
        }

        public virtual IGenericRepository<T, TId> GetRepository<T, TId>() where T : class, IGenericEntity<TId>
        {
            return new NHibernateGenericRepository<T,TId>(sessionProviderService, queryExecutorService, logService);
        }

        public virtual INonGenericRepository GetRepository()
        {
            // The untyped repository needs no query executor.
            return new NHibernateNonGenericRepository(sessionProviderService,logService);
        }
    }
}
