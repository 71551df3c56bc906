/*
 * Exposes the loggers for the unit-of-work and repository layers.
 */
using LORVETRO.Architecture.Utils.Log;

namespace LORVETRO.Architecture.Logging
{
    public interface ILogService
    {
        ILogger UnitOfWork { get; }
        ILogger Repository { get; }
    }
}
