namespace LORVETRO.Architecture.NHibernate.SessionManagement
{
    using global::NHibernate;

    /// <summary>
    /// Interface de um provedor de sessão
    /// </summary>
    public interface ISessionProviderService
    {
        /// <summary>
        /// Obtém a sessão do NHibernate
        /// </summary>
        /// <returns>Sessão do NHibernate</returns>
        ISession GetSession();

        /// <summary>
        /// Obtém a sessão stateless do NHibernate
        /// </summary>
        /// <returns>Sessão stateless do NHibernate</returns>
        IStatelessSession GetStatelessSession();

        /// <summary>
        /// Seta uma sessão do NHibernate
        /// </summary>
        /// <param name="session">A sessão</param>
        void SetSession(ISession session);

        /// <summary>
        /// Seta uma sessão stateless do NHibernate
        /// </summary>
        /// <param name="session">A sessão stateless</param>
        void SetStatelessSession(IStatelessSession session);

        /// <summary>
        /// Verifica se tem sessão do NHibernate
        /// </summary>
        /// <returns>Verdadeiro se possui a sessão</returns>
        bool HasSession();

        /// <summary>
        /// Verifica se tem sessão stateless do NHibernate
        /// </summary>
        /// <returns>Verdadeiro se possui a sessão</returns>
        bool HasStatelessSession();
    }
}
