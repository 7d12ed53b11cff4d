/*
 * Console entry point: sets a static scanner environment, passes the arguments to
 * C3d2Ptx.ProcessC3DMain, then waits for ENTER if "-wait" was given.
 */
using System;
using System.IO.Pipes;
using melvania.c3d2ptx;
using melvania.lib.Gen;

namespace ProcessC3DMain
{
    class ProcessC3DMain
    {
        static void Main( string[] args )
        {
            ScannerHelper.sEnvironment = new EnvironmentDescriptionTorsaraDesktop();
            C3d2Ptx.ProcessC3DMain( args );

			// Exact, case-sensitive match anywhere in args.
			if ( Array.IndexOf( args, "-wait" ) >= 0 )
			{
				// Runs only after processing returns.
				Console.WriteLine( "Press ENTER to exit" );
				Console.ReadLine();
			}
        }
    }
}
