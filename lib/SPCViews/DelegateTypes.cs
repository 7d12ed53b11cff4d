/*
 * Defines a contract for listing and deleting files, a handler that receives the old and new
 * session IDs, and a choice among vertical angle sides.
 */
using norlania.lib.wifi;
using norlania.lib.math.scan;
using QuabeVel;
using norlania.valsato.gui;
using ICaldeLio;
using norlania.lib.log;


namespace SPCViews
{
    public interface ISPCFiles
    {
        string[] GetFiles();
        void Delete(string file);
    }

    public delegate void SessionIDChangedHandler(string oldID, string newID);

    public enum VerticalAngles
    {
        FrontAndBack,
        Front,
        Back
    };
}
