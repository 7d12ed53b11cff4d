/*
 * Exception type carrying an optional message and inner exception, with no members beyond the base
 * Exception constructors.
 */
using System;

namespace melvania.lib.Gen {
    public class UserBreakException : Exception {
        public UserBreakException() { }
        public UserBreakException(string msg) : base(msg) {
        }
        
        public UserBreakException(string msg, Exception iex) : base(msg, iex) {
        }
    }
}
