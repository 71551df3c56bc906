/*
 * Wraps a unit of work, forwards each call to it, and on disposal rolls back if it still reports
 * being started, so a using block left without that state ending undoes the work.
 */
using System;

namespace LORVETRO.Architecture.UnitOfWork
{
    public class UnitOfWorkInstance : IUnitOfWorkInstance
    {
        private readonly IUnitOfWork _unitOfWork;
        private bool _disposed;

        public UnitOfWorkInstance(IUnitOfWork unitOfWork)
        {
            _unitOfWork = unitOfWork;
        }

        public void Commit()
        {
            _unitOfWork.Commit();
        }

        public void Rollback()
        {
            _unitOfWork.Rollback();
        }

        public virtual void Flush()
        {
            _unitOfWork.Flush();
        }

        public virtual bool IsStarted()
        {
            return _unitOfWork.IsStarted();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Rolls back only from Dispose(true) and only the first time; a second Dispose does
        /// nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // IsStarted is virtual, so a subclass override decides whether disposal rolls
                    // back.
                    if (IsStarted())
                        Rollback();
                }
            }

            _disposed = true;
        }
    }
}
