namespace LORVETRO.Architecture.NHibernate.SessionManagement
{
    using System;
    using System.Collections;
    using System.Threading;
    using System.Web;

    using global::NHibernate;

    /// <summary>
    /// Implementação do provedor de sessão
    /// </summary>
   public class SessionProviderService : ISessionProviderService
    {
        /// <summary>
        /// Chave do storage da sessão
        /// </summary>
        private const string Sessionkey = "NHIBERNATE_SESSION";

        /// <summary>
        /// Chave do storage para sessão stateless
        /// </summary>
        private const string StatelessSessionkey = "STATELESS_NHIBERNATE_SESSION";

        /// <summary>
        /// Mensagem de erro de quando não tem sessão disponível
        /// </summary>
        private const string NoSessionErrorMessage = "There was no available session. You may have forgotten to start a Unit of Work";

        /// <summary>
        /// Mensagem de erro de quando encontra a sessão quando seta uma sessão
        /// </summary>
        private const string SessionAlreadyExistsErrorMessage = "There was already an open session registered. You may have forgotten to commit or rollback a unit of work.";

        /// <summary>
        /// Cache estático de sessões usado quando não há contexto HTTP
        /// </summary>
        private static readonly IDictionary CacheStore = Hashtable.Synchronized(new Hashtable());

        /// <summary>
        /// Recupera a sessão de acordo com o prefixo passado
        /// </summary>
        /// <typeparam name="T">Tipo da sessão</typeparam>
        /// <param name="keyPrefix">Prefixo</param>
        /// <returns>A sessão</returns>
        private T GetSession<T>(string keyPrefix) where T : class
        {
            var key = this.GetSessionKey(keyPrefix);

            // An absent key means no unit of work was started on this thread.
            if (!GetCacheStore().Contains(key))
            {
                throw new SessionProviderException(NoSessionErrorMessage, this);
            }

            var session = (T)GetCacheStore()[key];

            // A slot cleared with null counts as missing and raises the same error as an absent
            // key.
            if (session == null)
            {
                throw new SessionProviderException(NoSessionErrorMessage, this);
            }

            return session;
        }

        /// <summary>
        /// Retorna instancia da sessão
        /// </summary>
        /// <returns>Instancia atual da sessão</returns>
        public ISession GetSession()
        {
            // Throws unless SetSession was called earlier on this same thread with a non-null
            // session.
            return this.GetSession<ISession>(Sessionkey);
        }

        /// <summary>
        /// Retorna instancia da sessão stateless
        /// </summary>
        /// <returns>Instancia atual da sessão</returns>
        public IStatelessSession GetStatelessSession()
        {
            // Stateless sessions use their own key, so both kinds can be registered side by side.
            return this.GetSession<IStatelessSession>(StatelessSessionkey);
        }

        /// <summary>
        /// Seta uma sessão com um determinado prefixo
        /// </summary>
        /// <typeparam name="T">Tipo da sessão</typeparam>
        /// <param name="session">Sessão a ser guardada</param>
        /// <param name="keyPrefix">Prefixo da sessão</param>
        private void SetSession<T>(T session, string keyPrefix) where T : class
        {
            var key = this.GetSessionKey(keyPrefix);

            // Passing null is always allowed, even over an open session, so callers clear the slot
            // after commit or rollback; only a non-null session over an existing one throws.
            if (this.HasSession(keyPrefix) && session != null)
            {
                throw new SessionProviderException(SessionAlreadyExistsErrorMessage, this);
            }

            // Storing null leaves the key in place, so later checks must also look at the value.
            GetCacheStore()[key] = session;
        }

        /// <summary>
        /// Seta uma sessão
        /// </summary>
        /// <param name="session">Sessão a ser guardada</param>
        public void SetSession(ISession session)
        {
            this.SetSession<ISession>(session, Sessionkey);
        }

        /// <summary>
        /// Seta uma sessão stateless
        /// </summary>
        /// <param name="session">Sessão a ser guardada</param>
        public void SetStatelessSession(IStatelessSession session)
        {
            this.SetSession<IStatelessSession>(session, StatelessSessionkey);
        }

        /// <summary>
        /// Verifica se tem uma determinada sessão com um determinado preifixo
        /// </summary>
        /// <param name="keyPrefix">Prefixo</param>
        /// <returns>Verdadeiro se possui a sessão</returns>
        private bool HasSession(string keyPrefix)
        {
            var key = this.GetSessionKey(keyPrefix);

            // A key can remain with a null value after clearing, so both conditions are needed for
            // a true result.
            return GetCacheStore().Contains(key) && GetCacheStore()[key] != null;
        }

        /// <summary>
        /// Verifica se tem sessão
        /// </summary>
        /// <returns>Verdadeiro se possui a sessão</returns>
        public bool HasSession()
        {
            return this.HasSession(Sessionkey);
        }

        /// <summary>
        /// Verifica se tem sessão stateless
        /// </summary>
        /// <returns>Verdadeiro se possui a sessão</returns>
        public bool HasStatelessSession()
        {
            return this.HasSession(StatelessSessionkey);
        }

        /// <summary>
        /// Recupera o cache store para guardar as sessões. Caso seja web utiliza o cache do http, caso seja sessão local, utiliza um Hashtable estático
        /// </summary>
        /// <returns>Cache Store de sessões</returns>
        private static IDictionary GetCacheStore()
        {
            // Inside a web request the items live only for that request; outside one, the static
            // table is shared by the whole process and only the thread id in the key keeps entries
            // apart.
            if (HttpContext.Current != null)
            {
                return HttpContext.Current.Items;
            }

            return CacheStore;
        }

        /// <summary>
        /// Obtém a chave da sessão usando a thread atual
        /// </summary>
        /// <param name="prefix">Prefixo</param>
        /// <returns>chave da sessão com base na thread atual</returns>
        private string GetSessionKey(string prefix)
        {
            // The thread id makes each thread's key unique, for example "NHIBERNATE_SESSION-7" for
            // managed thread 7, so threads sharing one store never see each other's sessions.
            return string.Format("{0}-{1}", prefix, Thread.CurrentThread.ManagedThreadId);
        }
    }
}
