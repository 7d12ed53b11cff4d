/*
 * Declares delegate signatures for configuration, marker, angle and zero callbacks, plus the
 * SELCMD command enum.
 */
using System.Windows.Forms;
using System.Management.Instrumentation;

using melvania.lib.MaskView;
using melvania.lib.Resources;
using norlania.lib.log;


using norlania.lib.math;
using melvania.lib.RelPRV;
using melvania.processing.markers;

using SLBridge;
using melvania.sc.ScanLib;


namespace RalvivikExpressLite
{
    //--------------
    public delegate void CreateUserConfiguration(string s);
    public delegate void LoadUserConfiguration(string[] s);
    public delegate void MarkersAreaInfo(Markers mrks, int da);

    // --------------
    // delegates
    public delegate void OnWorkAngleSetDelegate(double newang);
    public delegate void OnSetZeroDelegate();

    //---------------
    public enum SELCMD 
	{ 
		/// <summary>
		/// Members take implicit values from 0 in this order, so inserting or reordering them
		/// shifts the number of every later member.
		/// </summary>
		SCAN, NEWSCAN, SETCFG, SETVDENS, SETHDENS, ROTATE, LOADSCAN, PROCESS, SETPATH, SIMPLESCAN, RESETMIRRORFLAG,
		WAIT, UPDATENAME, USEPREVIEW, PREVIEW
	};
 }
