/*
 * Keeps the subscribers of ChangedValue and calls them all with a name and value on SignalEvent.
 */
using System;

namespace melvania.lib.RSParm
{
  public class RSParmEvent
  {
    RSParmEventHandler changedValue;
    
    public event RSParmEventHandler ChangedValue {
      add {
        var current= changedValue;
        RSParmEventHandler previous;
        do {
          previous= current;
          var combined = (RSParmEventHandler)Delegate.Combine(previous, value);
   // Stores the new delegate only if no other thread changed the field since it was read;
   // otherwise it retries with the newer value.
   current= System.Threading.Interlocked.CompareExchange(ref changedValue, combined, previous);
        } while(current!=previous);
      }
      remove {
        var current= changedValue;
        RSParmEventHandler previous;
        do {
          previous= current;
          var remaining = (RSParmEventHandler)Delegate.Remove(previous, value);
   current= System.Threading.Interlocked.CompareExchange(ref changedValue, remaining, previous);
        } while(current!=previous);
      }
    }
    
    /// <summary>
    /// The local copy keeps a concurrent unsubscribe from turning the field null between the check
    /// and the call.
    /// </summary>
    public void SignalEvent(string name, object val) { var del= changedValue; if(del!=null) del(name, val); }
  }
}
