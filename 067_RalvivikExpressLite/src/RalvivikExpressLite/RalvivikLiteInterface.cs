using System.Windows.Forms;
using System.Management.Instrumentation;

using norlania.lib.ControlSpace;
using melvania.lib.GUILIB;
using melvania.lib.MaskView;
using melvania.lib.Resources;
using norlania.lib.Log;

using bs.Processing.MFLib;
using bs.sdkEx.Processing.Process2;

using norlania.lib.Math;
using melvania.lib.PublishedInterfaces;
using melvania.lib.RelPRV;
using melvania.processing.markers;
using bs.MarkerControls;

using bs.sdkEx.Processing.ProcessingList;
using SLBridge;
using bs.sdkEx.Processing.Marker;
using bs.sdkEx.Processing;
using bs.sdkEx.GUIControls;
using bs.sdkEx.Processing.ProcessSource;
using melvania.sc.ScanLib;

using ProcessUnitSources = bs.sdkEx.Processing.Process2.ProcessUnitSources;
using norlania.lib.GUIControls;
using bs.MarkerViewAndManipulation;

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
		SCAN, NEWSCAN, SETCFG, SETVDENS, SETHDENS, ROTATE, LOADSCAN, PROCESS, SETPATH, SIMPLESCAN, RESETMIRRORFLAG,
		WAIT, UPDATENAME, USEPREVIEW, PREVIEW
	};
 }
