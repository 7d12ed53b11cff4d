using System;
using melvania.lib.Gen;
using melvania.lib.RelPRV;
using norlania.lib.math;
using norlania.lib.system;
using melvania.processing.mflib.common;
using melvania.CorrLib;

namespace melvania.processing.mflib
{
	[System.CodeDom.Compiler.GeneratedCodeAttribute( "xsd", "4.0.30319.1" )]
	[System.SerializableAttribute()]
	public enum RU_Algorithm
	{
		Direct,

		[System.Xml.Serialization.XmlEnumAttribute( "Heuristic 1D" )]
		Heuristic1D,
	}
}

namespace melvania.processing.mflib.common
{
	public enum MFPtsLineType
	{
		/// <summary>
		/// Phase + Amplitude
		/// </summary>
		Conv = 0,
		/// <summary>
		/// Amplitude + Distance
		/// </summary>
		AmpDist = 1,
		/// <summary>
		/// Amplitude + XYZ + Errors 
		/// </summary>
		AmpXYZ = 2
	}

	[Flags]
	public enum PTFlags
	{
		// Flags returned by C3D section
		PT_Primary = 0x0001,
		PT_Set = 0x0002,
		PT_ExportMask = 0x0004,
		PT_CrackLeft = 0x0008,
		PT_CrackDown = 0x0010,
		PT_UserMask = 0x0020,
		PT_ExpressMask = 0x0040,
		PT_AMin = 0x0080,
		PT_AMax = 0x0100,
		PT_DMin = 0x0200,
		PT_DMax = 0x0400,
		PT_Crack = 0x0800,
		PT_MinArea = 0x1000,
		PT_IncAngle = 0x2000,
		PT_Contr = 0x4000,
		PT_ContrAmp = 0x8000
	}

	public interface IResultContainer
	{
		void EndProcess( object result );
	}

	public delegate int MFGetPointFunc( int ax, int ay, int dist, bool qexp );

	public struct XTStat
	{
		public double X, Y, D;
	}

	public interface IMeshSave
	{
		void ProcessHeader( int NV, int NF );
		void ProcessVertex( float X, float Y, float Z, byte R, byte G, byte B );
		void ProcessFace( int p1, int p2, int p3 );
		bool ColorAtTheEnd();
		void ProcessColor( byte a );
		void Flush();
	}


	public delegate bool ProcessRawC3DPoint( AmpDistPT[] pt, int ax, int ay, bool qjmp, int[] pts, int hfind );

}
