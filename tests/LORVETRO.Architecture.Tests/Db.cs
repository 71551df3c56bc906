/*
 * Shared wiring for the database tests. One configurator and one session provider feed the unit of
 * work, the stateless unit of work and the repository service. All are static, so every test goes
 * through the same provider. The assembly attribute makes the tests run one at a time, since that
 * provider refuses a second session. The static constructor builds the schema before any member is
 * first used.
 */
using System.Collections.Generic;
using System.Linq;
using LORVETRO.Architecture.Entities;
using LORVETRO.Architecture.Logging;
using LORVETRO.Architecture.NHibernate.Context;
using LORVETRO.Architecture.NHibernate.Factories;
using LORVETRO.Architecture.NHibernate.Persistence;
using LORVETRO.Architecture.NHibernate.Queries;
using LORVETRO.Architecture.NHibernate.Repositories;
using LORVETRO.Architecture.NHibernate.SessionManagement;
using LORVETRO.Architecture.Repositories;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LORVETRO.Architecture.Tests
{
    /// <summary>
    /// While transient, equality rests on Name.
    /// </summary>
    public class Author : Entity
    {
        [DomainSignature]
        public virtual string Name { get; set; }
    }

    /// <summary>
    /// Title is the signature. Properties are virtual so NHibernate can proxy the class, as the
    /// lazy Author reference shows.
    /// </summary>
    public class Novel : Entity
    {
        [DomainSignature]
        public virtual string Title { get; set; }

        public virtual int Pages { get; set; }

        public virtual Author Author { get; set; }
    }

    /// <summary>
    /// The libraries wired as a caller does, against the MariaDB database of setup.sh.
    /// </summary>
    internal static class Db
    {
        public static readonly XmlMappingNHibernateConfigurator Configurator = new XmlMappingNHibernateConfigurator();
        public static readonly SessionProviderService Sessions = new SessionProviderService();
        public static readonly NHibernateUnitOfWork Work = new NHibernateUnitOfWork(Sessions, Configurator);
        public static readonly NHibernateStatelessUnitOfWork StatelessWork = new NHibernateStatelessUnitOfWork(Sessions, Configurator);
        public static readonly NHibernateRepositoryService Repositories = new NHibernateRepositoryService(Sessions, new HqlExecutorService(Sessions), new LogService(null));

        static Db()
        {
            // Runs once, before the first access to any Db member, so tests start on a freshly
            // built schema.
            new PersistenceService(Configurator).BuildPersistence();
        }

        /// <summary>
        /// Looks the repository up again on each access; the service returns the typed repository
        /// for Novel.
        /// </summary>
        public static IRepository<Novel> Novels
        {
            get { return Repositories.GetRepository<Novel>(); }
        }

        /// <summary>
        /// Empties the tables, then commits Dune (100 pages, no author), Robert (200) and Rupert
        /// (300), both by Herbert. Returned in that order, detached.
        /// </summary>
        public static Novel[] Seed()
        {
            using (var work = Work.Start())
            {
                // Novels are deleted before the Authors they reference.
                Sessions.GetSession().CreateQuery("delete from Novel").ExecuteUpdate();
                Sessions.GetSession().CreateQuery("delete from Author").ExecuteUpdate();
                var herbert = new Author { Name = "Herbert" };
                // Herbert is saved before the novels that point at him.
                Repositories.GetRepository<Author>().Save(herbert);
                var novels = new[]
                {
                    new Novel { Title = "Dune", Pages = 100 },
                    new Novel { Title = "Robert", Pages = 200, Author = herbert },
                    new Novel { Title = "Rupert", Pages = 300, Author = herbert }
                };
                foreach (var novel in novels)
                    Novels.Save(novel);
                work.Commit();
                // The saves set Ids on these instances, and tests use seeded[i].Id to look up rows
                // in later units.
                return novels;
            }
        }

        public static string Titles(IEnumerable<Novel> novels)
        {
            return string.Join(",", novels.Select(n => n.Title));
        }
    }
}
