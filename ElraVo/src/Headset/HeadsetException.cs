/*
 * Base exception for headset failures; catching it also catches ReadWriteException, which derives
 * from it.
 */
using System;

namespace ElraVo.Headset
{
    /// <summary>
    /// Base of the headset failures.
    /// </summary>
    public class HeadsetException : Exception
    {
        public HeadsetException() { }

        public HeadsetException(string message): base(message) { }

        /// <summary>
        /// Keeps the underlying failure as InnerException.
        /// </summary>
        public HeadsetException(string message, Exception innerException): base(message, innerException) { }
    }
}
