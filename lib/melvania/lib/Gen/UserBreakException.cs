/*
 * Exception type with the three usual constructors and no state beyond the message and the inner
 * exception.
 */
using System;

namespace melvania.lib.Gen
{
    public class UserBreakException : Exception
    {
        public UserBreakException() { }
        public UserBreakException(string msg)
            : base(msg)
        {
        }
        public UserBreakException(string msg, Exception iex)
            : base(msg, iex)
        {
        }
    }
}
