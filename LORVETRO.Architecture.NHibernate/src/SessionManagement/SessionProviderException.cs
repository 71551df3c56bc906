/*
 * Exception that carries the session provider involved, so a handler can inspect it; one
 * constructor also sets the message.
 */
using System;

namespace LORVETRO.Architecture.NHibernate.SessionManagement
{
    /// <summary>
    /// Session Provider Exception.
    /// </summary>
    public class SessionProviderException : Exception
    {
        private readonly ISessionProviderService sessionProviderService;

        /// <summary>
        /// The message stays at the base Exception default.
        /// </summary>
        public SessionProviderException(ISessionProviderService sessionProviderService) 
        {
            this.sessionProviderService = sessionProviderService;
        }

        public SessionProviderException(string message, ISessionProviderService sessionProviderService) : base(message)
        {
            this.sessionProviderService = sessionProviderService;
        }

        public ISessionProviderService SessionProviderService
        {
            get { return sessionProviderService; }
        }
    }
}
