/*
 * Declares a serializable exception type that adds only constructors to Exception; two of them
 * build the message with string.Format from a format string and arguments.
 */
using System;
using System.Runtime.Serialization;

namespace GarsaNex.Common
{
    [Serializable]
    class CustomException : Exception
    {
        public CustomException()
            : base()
        {
        }

        public CustomException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Formats the message here, so unmatched braces in the format throw FormatException. A
        /// call with a message alone, or with a message and an Exception, binds to the plainer
        /// overloads instead.
        /// </summary>
        public CustomException(string format, params object[] args)
            : base(string.Format(format, args))
        {
        }

        public CustomException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        public CustomException(string format, Exception innerException, params object[] args)
            : base(string.Format(format, args), innerException)
        {
        }

        /// <summary>
        /// Lets the [Serializable] exception be rebuilt from serialized data.
        /// </summary>
        protected CustomException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
