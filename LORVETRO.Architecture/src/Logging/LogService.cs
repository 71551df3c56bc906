/*
 * Builds named loggers for the unit-of-work and repository layers from a factory. BlackholeLogger
 * replaces any logger the factory can't supply, so neither property is null after construction.
 */
using LORVETRO.Architecture.Utils.Log;

namespace LORVETRO.Architecture.Logging
{
    public class LogService :
        ILogService
    {
        private const string FtArchitectureUnitOfWorkLogger = "LORVETRO.Architecture.UnitOfWork";
        private const string FtArchitectureRepositoryLogger = "LORVETRO.Architecture.Repository";
        private readonly ILogger repositoryLogger;
        private readonly ILogger unitOfWorkLogger;

        public LogService
            (ILoggerFactory loggerFactory)
        {
            // A null factory skips straight to the fallbacks below.
            if (loggerFactory != null)
            {
                unitOfWorkLogger = loggerFactory.Build(FtArchitectureUnitOfWorkLogger);
                repositoryLogger = loggerFactory.Build(FtArchitectureRepositoryLogger);

                // Returns early only when both loggers were built; if just one came back null, the
                // other is kept and only the missing one is replaced.
                if (unitOfWorkLogger != null && repositoryLogger != null)
                    return;
            }

            if (unitOfWorkLogger == null)
            {
                unitOfWorkLogger = new BlackholeLogger(FtArchitectureUnitOfWorkLogger);
            }
            if (repositoryLogger == null)
            {
                repositoryLogger = new BlackholeLogger(FtArchitectureRepositoryLogger);
            }
        }

        #region ILogService Members

        public ILogger UnitOfWork
        {
            get { return unitOfWorkLogger; }
        }

        public ILogger Repository {
            get { return repositoryLogger; }
        }

        #endregion
    }
}
