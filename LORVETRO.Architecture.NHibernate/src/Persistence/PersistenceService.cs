using LORVETRO.Architecture.NHibernate.Factories;
using LORVETRO.Architecture.Persistence;
using NHibernate.Cfg;
using NHibernate.Tool.hbm2ddl;


namespace LORVETRO.Architecture.NHibernate.Persistence
{
    public class PersistenceService : IPersistenceService
    {


        private readonly INHibernateConfigurator nHibernateConfigurator;
        public PersistenceService(INHibernateConfigurator nHibernateConfigurator)
        {
            this.nHibernateConfigurator = nHibernateConfigurator;

        }

        public virtual void BuildPersistence()
        {
            // Each call builds a fresh configuration instead of reusing the cached session
            // factory.
            Configuration cfg = nHibernateConfigurator.Configure();
            var export = new SchemaExport(cfg);
			// Script is written to the console and run against the database; justDrop is false, so the
			// schema is dropped and then recreated, erasing existing data.
			export.Execute(true, true, false);
        }

        public virtual void UpdatePersistence()
        {
            Configuration cfg = nHibernateConfigurator.Configure();
            var update = new SchemaUpdate(cfg);
			// Writes the script and applies it; SchemaUpdate only adds missing tables and columns
			// and never drops any.
			update.Execute(true, true);
        }    
        
    }
}
