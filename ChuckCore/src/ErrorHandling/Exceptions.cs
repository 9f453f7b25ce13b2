using System;

namespace ChuckCore.ErrorHandling
{
    /// <summary>
    /// Base type only; the protected constructor means only subclasses are created.
    /// </summary>
    class ChuckCoreException : Exception
    {
        protected ChuckCoreException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// Raised where a delete must not proceed; the message text carries the reason.
    /// </summary>
    class DeletePreventedException : ChuckCoreException
    {
        public DeletePreventedException(string message)
            : base(message)
        {
        }
    }
}
