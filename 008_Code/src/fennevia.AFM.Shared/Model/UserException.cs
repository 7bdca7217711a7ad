/*
 * Exception subtype adding no members; both constructors pass their message and optional inner
 * exception straight to Exception.
 */
using System;

namespace fennevia.AFM.Shared
{
    public class UserException : Exception
    {
        public UserException(string message)
            : base(message)
        {

        }

        public UserException(string message, Exception innerException)
            : base(message, innerException)
        {

        }
    }
}
