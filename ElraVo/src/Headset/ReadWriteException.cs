using System;

namespace ElraVo.Headset
{
    /// <summary>
    /// A failed read or write of a characteristic.
    /// </summary>
    public class ReadWriteException : HeadsetException
    {
        public ReadWriteException(string message): base(message) { }

        public ReadWriteException(string message, Exception innerException): base(message, innerException) { }
    }
}
