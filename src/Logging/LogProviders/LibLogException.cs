/*
 * Exception type that adds no members of its own and carries only a message and an optional inner
 * exception.
 */
using System;

namespace ConfigurationApp.Utilities.Logging.LogProviders
{
    public class LibLogException : Exception
    {
        public LibLogException(string message) : base(message)
        {
        }

        public LibLogException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
