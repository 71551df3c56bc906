/*
 * Runs a unit of work on an ordinary stateful NHibernate session and hands the open session to
 * other code through the session provider service. Start fetches the session factory on first use,
 * opens a session, begins its transaction and registers the session; Commit, Rollback and Flush
 * later fetch it back from the provider. Commit and Rollback end the transaction only while it is
 * active, then dispose the session and clear the provider, so a second call finds nothing and does
 * nothing. The static manager field points at the process-wide session manager, whose factory
 * cache is shared with the stateless unit of work.
 */
using LORVETRO.Architecture.Exceptions;
using LORVETRO.Architecture.NHibernate.Factories;
using LORVETRO.Architecture.NHibernate.SessionManagement;
using LORVETRO.Architecture.UnitOfWork;
using NHibernate;

namespace LORVETRO.Architecture.NHibernate.Context
{
    public class NHibernateUnitOfWork : IUnitOfWork
    {
        private readonly ISessionProviderService _sessionProviderService;
        private ISessionFactory _factory;
        private static NHibernateSessionManager _sessionManager;

        public NHibernateUnitOfWork(ISessionProviderService sessionProviderService, INHibernateConfigurator nHibernateConfigurator)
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
            _sessionProviderService.SetSession(null);

            // Fixed cache key shared with the stateless unit of work, so both open their sessions
            // from one factory.
            _factory = _sessionManager.GetSessionFactoryFor("sf");
        }
        public IUnitOfWorkInstance Start()
        {
            if(_factory == null)
            {
                // Lazy initialisation: calling Start without an earlier Initialise still fetches
                // the factory and also clears any stale registered session.
                Initialise(); 
            }
            if (_factory == null)
            {
                throw new UnitOfWorkException("The NHibernate session factory is not initialised", this);
            }

            var session = _factory.OpenSession();
            if (session == null)
            {
                throw new UnitOfWorkException("The NHibernate session is not initialised", this);
            }
            session.BeginTransaction();
            
            if (_sessionProviderService == null)
            {
                throw new UnitOfWorkException("The session provider service is not initialised", this);
            }
            _sessionProviderService.SetSession(session);

            return new UnitOfWorkInstance(this);
        }
        public void Commit()
        {
            if (_sessionProviderService == null)
            {
                throw new UnitOfWorkException("The session provider service is not initialised", this);
            }

            var session = _sessionProviderService.GetSession();
            
            if(session != null)
            {
                var tx = session.Transaction;
                if (tx.IsActive)
                {
                    tx.Commit();
                }
                session.Dispose();
                _sessionProviderService.SetSession(null);
            }

        }
        public void Rollback()
        {
            if (_sessionProviderService == null)
            {
                throw new UnitOfWorkException("The session provider service is not initialised", this);
            }
            var session = _sessionProviderService.GetSession();

            if (session != null)
            {
                var tx = session.Transaction;
                if (tx.IsActive)
                {
                    tx.Rollback();
                }
                session.Dispose();
                _sessionProviderService.SetSession(null);
            }
        }
        /// <summary>
        /// Pushes pending changes to the database inside the open transaction without committing
        /// it; with no registered session the call does nothing.
        /// </summary>
        public void Flush()
        {
            if (_sessionProviderService == null)
            {
                throw new UnitOfWorkException("The session provider service is not initialised", this);
            }
            var session = _sessionProviderService.GetSession();
            if(session != null)
            {
                session.Flush();
            }           
        }

        public bool IsStarted()
        {
            // No registered session means not started; a registered session that is closed also
            // reports false.
            if (!_sessionProviderService.HasSession())
                return false;

            var session = _sessionProviderService.GetSession();
            return session.IsOpen;
        }
    }
}
