/*
 * Disposable handle offering the commit, rollback, flush and started controls.
 */
using System;

namespace LORVETRO.Architecture.UnitOfWork
{
    public interface IUnitOfWorkInstance : IDisposable
    {
        void Commit();
        void Rollback();
        void Flush();
        bool IsStarted();
    }
}
