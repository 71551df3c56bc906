/*
 * Builds NHibernate session factories from an injected configurator and caches them by key string
 * inside one process-wide instance. GetInstance creates that instance on its first call and keeps
 * the configurator it was given; later calls return the same instance and ignore their argument.
 * GetSessionFactoryFor looks up the key under a shared static lock, and on a miss it runs the
 * configurator, builds a factory and stores it, so each key is configured and built at most once.
 */
using System;
using System.Collections;
using LORVETRO.Architecture.NHibernate.Factories;
using NHibernate;

namespace LORVETRO.Architecture.NHibernate.Context
{
    /// <summary>
    /// This class creates and caches session factories using the configured NHibernate configurator.
    /// </summary>
    internal sealed class NHibernateSessionManager
    {
        #region Thread-safe, lazy Singleton

        private readonly INHibernateConfigurator _nHibernateConfigurator;

        private static NHibernateSessionManager _instance;

        /// <summary>
        /// This is a thread-safe, lazy singleton.
        /// </summary>
        public static NHibernateSessionManager GetInstance(INHibernateConfigurator configurator)
        {
            // Fast path without locking; the check is repeated inside the lock so two threads
            // racing past here still create only one instance.
            if (_instance != null) return _instance;

// ReSharper disable InconsistentNaming
            lock (_locker)
            {
                if (_instance == null)
                    _instance = new NHibernateSessionManager(configurator);
            }

            return _instance;
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Constructs a NHibernateSessionManager for the given configurator.
        /// </summary>
        private NHibernateSessionManager(INHibernateConfigurator nHibernateConfigurator)
        {
            _nHibernateConfigurator = nHibernateConfigurator;
        }       
        
        #endregion

        public ISessionFactory GetSessionFactoryFor(string sessionFactoryConfigPath)
        {
            ISessionFactory sessionFactory;
// ReSharper disable InconsistentNaming
            lock (_locker)
            {
                // Hashtable returns null for an absent key, so a miss falls through to building;
                // the key only names the cache slot and is never passed to the configurator.
                sessionFactory = (ISessionFactory) _sessionFactories[sessionFactoryConfigPath];
                if (sessionFactory != null) return sessionFactory;

                var cfg = _nHibernateConfigurator.Configure();
                sessionFactory = cfg.BuildSessionFactory();

                if (sessionFactory == null)
                    throw new InvalidOperationException("cfg.BuildSessionFactory() returned null.");

                // Lookup and insert share the lock, so Add never meets a key another thread has
                // already inserted.
                _sessionFactories.Add(sessionFactoryConfigPath, sessionFactory);
            }

            return sessionFactory;
        }

        #region Member variables

        // ReSharper disable once InconsistentNaming
        private static readonly Object _locker = new Object();
        private readonly Hashtable _sessionFactories = new Hashtable();
        
        #endregion
    }
}
