/*
 * Carries one verification event as a numeric level, a severity name and a message. The level
 * indexes errs, which lists its names in the same order as eventcode.
 */
using System;

namespace zendenix.verify
{
	public enum eventcode { INFO, WARNING, MINOR_ERROR, ERROR, SEVERE, FATAL};

    public class VfyEventArgs : EventArgs
	{
		public int level;
		public string severity;
		public string message;
		
		string [] errs =  { "Information",	"Warning",	"Minor error", "Error",		"Severe",	"Fatal" }; 
		
		public VfyEventArgs(int lvl, string msg)
		{
		  level = lvl;
		  // Levels outside errs keep their number with a question mark, so 7 gives "7?" and -1
		  // gives "-1?".
		  if ((lvl < 0)||(lvl >= errs.Length))
		    severity = lvl.ToString()+ "?";
		  else
		    severity = errs[lvl];
		  message = msg;
		}
	}
}
