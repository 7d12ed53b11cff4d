/*
 * Declares a length-unit enum, an output-file-name source interface and a configuration callback
 * delegate.
 */
using System.Windows.Forms;

namespace melvania.SdkEx.GUI
{
	internal enum LengthUnits {mm=0,mcm=1}

	public interface IOutFilenameManagerSource
	{
		string OutFileName {get;set;}
		bool GenDate {get;}
	}

	public delegate void ApplyConfig(string cfg);
}
