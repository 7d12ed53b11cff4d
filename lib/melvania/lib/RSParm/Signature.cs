/*
 * Produces identity strings used to stamp ISVParams objects. A signature is built from USERDOMAIN
 * plus the user name or suffix, together with a timestamp fixed at first use and a per-instance
 * counter, and these form a "human guid". Sign keeps an existing Guid or creates a new one. Sync
 * walks subsections depth-first before the parent and signs only where the version check fails or
 * the ID is empty.
 */
using System;

namespace melvania.lib.RSParm
{
  public class Signature : ISyncParams, IReadParams
  {
    string m_username;
    string m_suffix = "";
    /// <summary>
    /// Rises on each GetHumanGuid; GetPreviousHumanGuid reuses the last value, and before any call
    /// it formats -1 as "-001".
    /// </summary>
    int cnt = 0;
    
    string ts = null;
    
    public Signature()
    {
     m_username = Environment.GetEnvironmentVariable("USERNAME"); 
    }
    
    #region ISyncParams Members
    
    public string Suffix
    {
      get
      {
        return m_suffix;
      }
      set
      {
        m_suffix = value;
      }
    }
    
    public string Username
    {
      get
      {
        return m_username;
      }
      set
      {
        m_username = value;
      }
    }

    public string GetSignature()
    {
      string dom = Environment.GetEnvironmentVariable("USERDOMAIN");
      string res = dom + ";" + m_username;
      if( Suffix != "" ) {
        // With a suffix the user name is dropped: domain "LAB" and suffix "x" give "LAB_x", while
        // no suffix gives "LAB;user".
        res = dom + "_" + Suffix;
      }
      return res;
    }

    public string GetTimeStamp()
    {
      if( ts==null ) {
        // Cached for the lifetime of the instance at minute precision, so guids from one instance
        // differ only by the counter.
        ts = DateTime.Now.ToString("yyyy.MM.dd HH:mm");
      }
      return ts;
    }
    
    public string GetHumanGuid()
    {
      string fmt = "{0}@{1};{2:000}";
      string stamp = GetTimeStamp();
      string sign  = GetSignature();
      // E.g. stamp S, signature "LAB;user" and counter 7 give "S@LAB;user;007".
      return string.Format(fmt, stamp, sign, cnt++);
    }

    public string GetPreviousHumanGuid()
    {
      return string.Format("{0}@{1};{2:000}", GetTimeStamp(), GetSignature(), cnt-1);
    }
    
    public void Sign(ISVParams p, string comment)
    {
      // Guid.Empty marks an object that was never signed.
      Guid g = p.Guid.Equals(Guid.Empty)? Guid.NewGuid(): p.Guid;
      p.SetIdentity(g, GetHumanGuid(), comment);
    }

    public void Sign(ISVParams p)
    {
      Sign(p, "");
    }
    public void SignRec(ISVParams p, string comment)
    {
      // Subsections go through the conditional Sync, while the parent itself is always signed.
      foreach( ISVParams s in p.SubSections) {
        Sync(s, comment, true);
      }
      Sign(p, comment);
    }


    #endregion

    #region IRSyncParams Members

    public void SyncUp(IParams prm)
    {
    }

    public void SyncDown(IParams prm)
    {
      // Needs the concrete SVParams type, and signs only objects marked as changed.
      if( !(prm is SVParams) ) {
        throw new ArgumentException("Parameter should be Sign-able", "prm");
      }
      SVParams sv = prm as SVParams;
      if( sv.Changed ) {
        Sign(sv);
      }
    }

    public void Sync(IParams prm, string comment, bool rec)
    {
      if( !(prm is ISVParams) ) {
        throw new ArgumentException("Parameter should be Sign-able", "prm");
      }
      ISVParams sv = prm as ISVParams;
      if( rec ) {
        if( sv.HasSubsections ) {
          foreach( ISVParams s in sv.SubSections ) {
            Sync(s, comment, true); 
          }
        }
      }
      // Objects whose version check passes and that already have an ID are left untouched.
      if( !sv.CheckRVersion() || sv.ID == null || sv.ID == string.Empty ) {
        Sign(sv, comment);
      }
    }

    #endregion
  }
}
