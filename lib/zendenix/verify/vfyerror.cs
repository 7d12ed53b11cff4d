using System.Xml;
	
namespace zendenix.verify
{
	public enum numtype {ANY, NONZERO, NEGATIVE, NONPOSIIVE, NONNEGATIVE, POSITIVE};
	public enum ZENDENIXClassTypes {CommunicationOnly, RangeUnit, DeflectionOnly, CompleteScanner};
	
		
	/// <summary>
	/// used to raise events  to be handled by Main
	/// </summary>
	public class vfyerror
	{
	    public delegate void VfyEventHandler(object sender, VfyEventArgs va);
	    
	    public event VfyEventHandler VfyEvent;
	    
	    /// <summary>
	    /// These overloads all funnel into the node-taking version and pass a null node when none
	    /// is given.
	    /// </summary>
	    public void RaiseVfyEvent(eventcode level, string msg)
	    {
	      RaiseVfyEvent(null, (int)level, msg);
	    }

	    public void RaiseVfyEvent(int level, string msg)
	    {
	      RaiseVfyEvent( null, level, msg); 
	    }

		public void RaiseVfyEvent(XmlNode xn, eventcode level, string msg)
	    {
		  RaiseVfyEvent(xn, (int)level, msg);
	    }
	    
		public void RaiseVfyEvent(XmlNode xn, int level, string msg)
	    {
	      // VfyEvent is invoked without a null check, so at least one handler must be attached
	      // before any event is raised.
	      zendenix.verify.VfyEventArgs vfy = new zendenix.verify.VfyEventArgs(level, msg);
	      // this invokes the event handler in the calling program
	      VfyEvent(xn,vfy);
	    }
	
	}
}
