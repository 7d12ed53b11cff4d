/*
 * Defines the exception the bus layer throws, prefixing each message with "UBUS:".
 */
using System;

namespace norlania.hwlib.bus
{
    public class ExceptionUBus : ApplicationException
    {
        public ExceptionUBus(string error) : base("UBUS:" + error) { }
    }
}
