using System.Collections;

namespace melvania.lib.RSParm
{
  /// <summary>
  /// Parameter name to RSParmEvent: the subscribers of each parameter of a Params set.
  /// </summary>
  public class HashEventTable
  {
    Hashtable m_events = new Hashtable();

    public void Subscribe(string name, RSParmEventHandler h)
    {
      RSParmEvent ev = (RSParmEvent)m_events[name];
      if (ev == null) {
        ev = new RSParmEvent();
        m_events[name] = ev;
      }
      ev.ChangedValue += h;
    }

    public void UnSubscribe(string name, RSParmEventHandler h)
    {
      RSParmEvent ev = (RSParmEvent)m_events[name];
      if (ev != null)
        ev.ChangedValue -= h;
    }

    /// <summary>
    /// Calls the subscribers of this name only; a name nobody subscribed to does nothing.
    /// </summary>
    public void SignalEvent(string name, object val)
    {
      RSParmEvent ev = (RSParmEvent)m_events[name];
      if (ev != null)
        ev.SignalEvent(name, val);
    }
  }
}
