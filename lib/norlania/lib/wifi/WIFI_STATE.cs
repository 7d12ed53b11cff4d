/*
 * Lists the wifi states as explicit int values.
 */
namespace norlania.lib.wifi
{
    /// <summary>
    /// No member is zero, so an unassigned default value matches none of them.
    /// </summary>
    public enum WIFI_STATE : int
    {
        CONNECTED = 1,
        VISIBLE = 2,
        UNDEFINED = 3
    }
}
