namespace LORVETRO.Architecture.NHibernate.Factories
{
    using global::NHibernate.Cfg;

    /// <summary>
    /// Interface para implementar a configuração do NHibernate
    /// </summary>
    public interface INHibernateConfigurator
    {
        /// <summary>
        /// Configura o NHibernate e o mappa
        /// </summary>
        /// <returns>Configuração para obter as sessões</returns>
        Configuration Configure();
    }
}
