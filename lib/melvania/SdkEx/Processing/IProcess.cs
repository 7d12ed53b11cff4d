using System;

using melvania.lib.Gen;
using melvania.lib.RSParm;
using melvania.lib.RelPRV;

namespace melvania.SdkEx.Processing
{
	//-------------------------------------------------------------
	/// <summary>
	/// Process delegate - All Lobal Processings use it
	/// </summary>
	/// <returns></returns>
	public delegate bool Proc();
	//-------------------------------------------------------------
	/// <summary>
	/// Process interface
	/// </summary>
    public interface IProcess
	{
		/// <summary>
		/// Execute the process
		/// </summary>
		/// <param name="pr">Delegate for this process</param>
		/// <param name="msg">message string</param>
		void DoProcess( Proc pr, string msg);
	}

}
