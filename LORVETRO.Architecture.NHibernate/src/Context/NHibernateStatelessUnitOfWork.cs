/*
 * Runs a unit of work on an NHibernate stateless session and hands the open session to other code
 * through the session provider service. Start fetches the session factory on first use, opens a
 * stateless session, begins its transaction and registers the session with the provider. Commit or
 * Rollback later fetch it back from the provider, end the transaction if it is still active,
 * dispose the session and clear the provider. The session manager is one process-wide instance, so
 * every unit of work shares its factory cache.
 */
using System;
using LORVETRO.Architecture.Exceptions;
using LORVETRO.Architecture.NHibernate.Factories;
using LORVETRO.Architecture.NHibernate.SessionManagement;
using LORVETRO.Architecture.UnitOfWork;
using NHibernate;

namespace LORVETRO.Architecture.NHibernate.Context
{
    public class NHibernateStatelessUnitOfWork : IStatelessUnitOfWork
    {
        private readonly ISessionProviderService _sessionProviderService;
        private ISessionFactory _factory;
        private static NHibernateSessionManager _sessionManager;

        public NHibernateStatelessUnitOfWork(ISessionProviderService sessionProviderService, INHibernateConfigurator nHibernateConfigurator)
        {
            _sessionProviderService = sessionProviderService;
            // The first instance constructed decides which configurator the shared manager keeps;
            // configurators passed to later instances are ignored.
            if (_sessionManager == null)
            {
                _sessionManager = NHibernateSessionManager.GetInstance(nHibernateConfigurator);
            }
        }
        public void Initialise()
        {
            if(_sessionProviderService == null)
            {
                throw new UnitOfWorkException("The session provider service is not initialised", this);
            }
            // Clears any session still registered from an earlier run before the factory is
            // fetched.
            _sessionProviderService.SetStatelessSession(null);

            // Uses the fixed cache key "sf", the same key the stateful unit of work passes, so
            // both draw on one cached factory.
            _factory = _sessionManager.GetSessionFactoryFor("sf");
        }
        public IUnitOfWorkInstance Start()
        {
            if (_factory == null)
            {
                Initialise();
            }
            if (_factory == null)
            {
                throw new UnitOfWorkException("The NHibernate session factory is not initialised", this);
            }

            var session = _factory.OpenStatelessSession();
            if (session == null)
            {
                throw new UnitOfWorkException("The NHibernate session is not initialised", this);
            }
            // The transaction is begun before registration, so a session found through the
            // provider already has a transaction.
            session.BeginTransaction();

            if (_sessionProviderService == null)
            {
                throw new UnitOfWorkException("The session provider service is not initialised", this);
            }
            _sessionProviderService.SetStatelessSession(session);

            return new StatelessUnitOfWorkInstance(this);
        }
        public void Commit()
        {
            if (_sessionProviderService == null)
            {
                throw new UnitOfWorkException("The session provider service is not initialised", this);
            }

            var session = _sessionProviderService.GetStatelessSession();

            if (session != null)
            {
                var tx = session.Transaction;
                // IsActive is false once the transaction has ended, and in that case only the
                // session is disposed.
                if (tx.IsActive)
                {
                    tx.Commit();
                }
                session.Dispose();
                _sessionProviderService.SetStatelessSession(null);
            }

        }
        public void Rollback()
        {
            if (_sessionProviderService == null)
            {
                throw new UnitOfWorkException("The session provider service is not initialised", this);
            }
            var session = _sessionProviderService.GetStatelessSession();

            if (session != null)
            {
                var tx = session.Transaction;
                if (tx.IsActive)
                {
                    tx.Rollback();
                }
                session.Dispose();
                _sessionProviderService.SetStatelessSession(null);
            }
        }
        /// <summary>
        /// IStatelessSession has no Flush because each write goes straight to the database, so this
        /// always throws.
        /// </summary>
        public void Flush()
        {
            throw new NotSupportedException("Flushing is not supported on a stateless session");
        }

        public bool IsStarted()
        {
            // Returns false when no session is registered, which includes the state after Commit
            // or Rollback clear the provider.
            if (!_sessionProviderService.HasStatelessSession())
                return false;

            var session = _sessionProviderService.GetStatelessSession();
            return session.IsOpen;
        }
    }
}
