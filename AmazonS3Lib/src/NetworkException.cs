using System;

namespace AmazonS3Lib
{
    /// <summary>
    /// Network exception.
    /// </summary>
    public class NetworkException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the NetworkException class.
        /// </summary>
        public NetworkException()
        {

        }

        /// <summary>
        /// Initializes a new instance of the NetworkException class 
        /// with a specified error message.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public NetworkException(string message)
            : base(message)
        {

        }

        /// <summary>
        /// Initializes a new instance of the NetworkException class 
        /// with a specified error message and a reference to the inner exception that 
        /// is the cause of this exception.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="inner">The exception that is the cause of the current exception, or a null reference 
        /// if no inner exception is specified.</param>
        public NetworkException(string message, Exception inner)
            : base(message, inner)
        {

        }
    }
}
