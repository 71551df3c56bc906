/*
 * Runs the library end to end. It rebuilds the schema, then wires one session provider that is
 * shared by a unit of work and a repository service. The planets given on the command line are
 * saved in one committed unit, then counted and queried in a second unit. The repository is used
 * only inside a started unit, because the session it reads through exists only while a unit is
 * open.
 */
using System;
using LORVETRO.Architecture.Logging;
using LORVETRO.Architecture.NHibernate.Context;
using LORVETRO.Architecture.NHibernate.Factories;
using LORVETRO.Architecture.NHibernate.Persistence;
using LORVETRO.Architecture.NHibernate.Queries;
using LORVETRO.Architecture.NHibernate.Repositories;
using LORVETRO.Architecture.NHibernate.SessionManagement;
using LORVETRO.Architecture.Queries;

namespace Example
{
    /// <summary>
    /// Saves the planets given as Name:Moons, then reads them back from the database.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length == 0)
                args = new[] { "Mercury:0", "Earth:1", "Mars:2", "Jupiter:95" };

            var configurator = new XmlMappingNHibernateConfigurator();
            // BuildPersistence recreates the schema, so each run starts from empty tables.
            new PersistenceService(configurator).BuildPersistence();
            var sessionProvider = new SessionProviderService();
            var unitOfWork = new NHibernateUnitOfWork(sessionProvider, configurator);
            var repositoryService = new NHibernateRepositoryService(sessionProvider, new HqlExecutorService(sessionProvider), new LogService(null));
            var planets = repositoryService.GetRepository<Planet>();

            using (var work = unitOfWork.Start())
            {
                foreach (var arg in args)
                {
                    var parts = arg.Split(':');
                    // An argument without a colon, such as "Pluto", gets 0 moons; a count that
                    // isn't a number makes int.Parse throw and ends the run.
                    planets.Save(new Planet { Name = parts[0], Moons = parts.Length > 1 ? int.Parse(parts[1]) : 0 });
                }
                // Without Commit the saves are rolled back when the unit is disposed.
                work.Commit();
            }

            using (unitOfWork.Start())
            {
                Console.WriteLine("Saved planets: " + planets.GetCount());
                // The query keeps Moons > 0 and sorts by Name ascending. With the default
                // arguments it lists Earth, Jupiter and Mars, and leaves out Mercury.
                var withMoons = planets.CreateQuery()
                    .Where(p => p.Moons, CriteriaOperator.GreaterThan, 0)
                    .Sort.By(p => p.Name).Ascending().Done();
                foreach (var planet in planets.FindBy(withMoons))
                    Console.WriteLine("{0} ({1}): {2} moons", planet.Name, planet.Id, planet.Moons);
            }
        }
    }
}
