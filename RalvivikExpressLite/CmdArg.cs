/*
 * Pairs a command code with its arguments for queued execution.
 */
namespace RalvivikExpressLite
{
	public class CmdArg
	{
		public SELCMD Cmd;
		public object[] Arg;
		public CmdArg(SELCMD _Cmd, params object[] _Arg)
		{
			Cmd = _Cmd;
            Arg = _Arg;
		}
	}
}
