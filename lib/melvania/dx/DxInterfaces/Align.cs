using System;
using System.Linq;
using System.Drawing;

using melvania.lib.Gen;
using norlania.lib.math.geom;
using melvania.lib.GUIInterfaces;

namespace melvania.dx.DxInterfaces
{
	//  Interfaces to location optimization (align)
	//  ===========================================

	//abstraction of align UI <-> algorithm
	public interface IAlignControl : IProgress
	{
		//alignment parameters - to get
		int ParIters {get;}
		int ParStep {get;}
		float ParLimit { get;}
		bool ParSmart {get;}
		bool AsGroup {get;}  //best of group

		//alignment parameters - can use for passing data
		object ParObject {get;set;}

		//MLV control object - pointer to IMLVInfoProvider
		IMLVControl MLVControl {get;}
		IMLVInfoProvider MLVInfoProvider {get;}

		//set global info
		void ResetView(IMLVInfoProvider mip);		//act as INFO ACTIVATED
		void ResetInfo();
		void SetIterInfo(int iterLeft,int matched);
		void SetSceneAWD(string scName, double awdAll, double awdMax, string maxScn);
		void SetSceneDispl(string scName, double displ);

		//user requests
		bool StopRQ {get;}

		//callback to execute alignment - it's normally started from GUI, but may be started from back thread
		//thus we should bring it there, because it requires GUI resources
		DoAlignFN DoAlignCallback {get;set;}
	}

	//dummy implementation, for creating mocks
	public class AlignControlDummy : IAlignControl
	{
		/// <summary>
		/// Shared single instance; the private constructor below keeps every other caller on this
		/// one object.
		/// </summary>
		public readonly static AlignControlDummy Instance = new AlignControlDummy();
		AlignControlDummy(){}

		#region IProgress Members
		/// <summary>
		/// Every member is virtual with a do-nothing or default body, so a mock overrides only the
		/// members a test needs.
		/// </summary>
		public virtual int ProgressMax { get{return 0;} set{}}
		public virtual void SetProgress(int p){}
		public virtual void SetText(string s){}
		#endregion

		#region IAlignControl Members
		public virtual int ParIters{get{return 0;}}
		public virtual int ParStep{get{return 0;}}
		/// <summary>
		/// Returns float.MaxValue rather than 0, so a limit check against this mock never stops on
		/// the limit.
		/// </summary>
		public virtual float ParLimit {get{return float.MaxValue;}}
		public virtual bool ParSmart{get{return false;}}
		public virtual bool AsGroup{get{return false;}}
		public virtual object ParObject{get{return null;} set{}}
		public virtual IMLVControl MLVControl{get{return null;}}
		public virtual IMLVInfoProvider MLVInfoProvider{get{return null;}}
		public virtual void ResetView(IMLVInfoProvider mip){}
		public virtual void ResetInfo(){}
		public virtual void SetIterInfo(int iterLeft,int matched){}
		public virtual void SetSceneAWD(string scName, double awdAll, double awdMax, string maxScn){}
		public virtual void SetSceneDispl(string scName, double displ){}
		/// <summary>
		/// Always false, so a loop polling StopRQ on this mock runs until its own end condition.
		/// </summary>
		public virtual bool StopRQ{get{return false;}}
		/// <summary>
		/// The setter discards the value, so a callback assigned here reads back as null.
		/// </summary>
		public virtual DoAlignFN DoAlignCallback{get{return null;} set{}}
		#endregion
	}

	//align finder algo interface
	public delegate void DoAlignFN (IAlignControl ac);


	//  Interfaces to Pose Finding
	//  ==========================

	//conversion etalon to output coords
	public enum ColorConverterType { Solid, Texture, Amplitude, Count}


	//common inteface of finders (leafs and nodes)
	public interface IPoseFinder
	{
		/// <summary>
		/// Takes arrays of camera and scan points; the bool result reports whether they were
		/// accepted.
		/// </summary>
		bool ProcessEtalon(Array campts, Array scanpts);
		void ProcessPoint(PointF UV, VD3 XYZ, double weight);
		/// <summary>
		/// The bool result says whether a pose was produced; the out value is assigned on both
		/// outcomes, as C# requires.
		/// </summary>
		bool Calculate(out ICamPos res);
	}


	//camera position interface
	public interface ICamPos
	{
		/// <summary>
		/// The bool result says whether a colour was obtained for the point from the image.
		/// </summary>
		bool GetColor(Bitmap img, ref VD3 pt, out Color res);
		VD3 GetPoint (ref VD3 pt);
		void PrintInfo(System.IO.TextWriter log);
	}


	//CORNERS
	//=======
	/* This is set of virtual points, corresponding tightly to physical ones.
	 * For printed scenes we use 4 corners of printed scene (if pad=frame, no borders).
	 * In future, if one require more precision, this set may be extended to new pointx by some
	 * transformation (scene2camera, refering surface and possible non-eucledian errors)
	 */

	//client interface
	public interface ILScenCorners
	{
		Array ScanPoints3D {get;}
		Array ScanPoints {get;}
		Array PhotoPoints {get;}
		void Reset();
		/// <summary>
		/// Adds one photo point and one scan point as a matched pair.
		/// </summary>
		void AddPair(PointF ppt, PointF spt, norlania.lib.math.geom.RSPadM pad, int height);
	}
}
