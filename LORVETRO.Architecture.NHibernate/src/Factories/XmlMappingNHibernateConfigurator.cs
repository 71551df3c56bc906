/*
 * Returns an NHibernate configuration filled from the application's default configuration source
 * by the parameterless Configure call.
 */
using System.Diagnostics.CodeAnalysis;
using NHibernate.Cfg;

namespace LORVETRO.Architecture.NHibernate.Factories
{
    public class XmlMappingNHibernateConfigurator : INHibernateConfigurator
    {
        public Configuration Configure()
        {
            var cfg = new Configuration();
            return cfg.Configure();
        }
    }
}
