/*
 * Exception that can carry the unit of work involved when it was raised, so handlers can reach it.
 */
using System;
using LORVETRO.Architecture.UnitOfWork;

namespace LORVETRO.Architecture.Exceptions
{
    public class UnitOfWorkException : Exception
    {
        readonly IUnitOfWork unitOfWork;

        public UnitOfWorkException(IUnitOfWork unitOfWork)
        {
            this.unitOfWork = unitOfWork;
        }

        public UnitOfWorkException(string message, IUnitOfWork unitOfWork) : base(message)
        {
            this.unitOfWork = unitOfWork;
        }

        public UnitOfWorkException(){}

        public UnitOfWorkException(string message) : base(message){}

        /// <summary>
        /// Null when one of the constructors without a unit of work was used.
        /// </summary>
        public IUnitOfWork UnitOfWork
        {
            get { return unitOfWork; }
        }
    }
}
