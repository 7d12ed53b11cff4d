/*
 * Declares function-block descriptions for temperature sensors and CBUS data streams, each
 * extending IFBDescription.
 */
using System;

namespace melvania.lib.Interfaces
{
    public interface ITSensorDescription : IFBDescription
    {
        String DS_EEPROM { get; }
        String Idx { get; }
    }

    public interface IFBCBUSDataStreamDescription : IFBDescription
    {
        String PacketId { get; }
    }
}
