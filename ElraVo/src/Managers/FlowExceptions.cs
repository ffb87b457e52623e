/*
 * Declares two exception types that carry no state of their own, each giving the three usual
 * Exception constructors, so callers can catch these conditions by type.
 */
using System;

namespace ElraVo.Managers
{
    public class UserIsStimulatingException : Exception
    {
        public UserIsStimulatingException() { }

        public UserIsStimulatingException(string message) : base(message) { }

        /// <summary>
        /// Passes e to the base class as InnerException, keeping the underlying failure.
        /// </summary>
        public UserIsStimulatingException(string message, Exception e) : base(message, e) { }
    }

    public class UserNotLoggedInException : Exception
    {
        public UserNotLoggedInException() { }

        public UserNotLoggedInException(string message) : base(message) { }

        public UserNotLoggedInException(string message, Exception e) : base(message, e) { }
    }
}
