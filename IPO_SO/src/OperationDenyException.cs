using System;

namespace IPO_SO
{
    /// <summary>
    /// Исключение нарушения бизнес-логики, в операции работы с обращениями.
    /// </summary>
    sealed class OperationDenyException : Exception
    {
        /// <summary>
        /// Thrown when an operation on appeals breaks a business rule. The message is meant for the
        /// user.
        /// </summary>
        public OperationDenyException(string msg) : base(msg)
        {

        }
    }
}
