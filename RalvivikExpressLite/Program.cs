/*
 * Starts the application by handing the command-line arguments to SscanMain.SESMain.
 */
using System;

namespace RalvivikExpressLite
{
	static class Program
	{
		[STAThread]
		static void Main(string[] args)
		{
			SscanMain.SESMain(args);
		}
	}
}
