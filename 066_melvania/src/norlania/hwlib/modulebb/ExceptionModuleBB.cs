/*
 * Exception for the board modules, prefixing each message with "BB:".
 */
using System;

namespace norlania.hwlib.modulebb
{
    public class ExceptionModuleBB : ApplicationException
    {
        public ExceptionModuleBB(string error) : base("BB:" + error) { }
    }
}
