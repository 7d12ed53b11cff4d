/*
 * Declares a callback that receives one line of text and returns nothing.
 */
namespace norlania.lib.wifi
{
    public delegate void LogWrite(string txt);
}
